/// <summary>
/// One line of the match scoreboard: a human (player, aiPhotonViewId -1) or a bot (keyed by its
/// view id). deaths above 0 means out of the match, at the given placement.
/// </summary>
public class ScoreboardEntry {
	public PhotonPlayer player;
	public int aiPhotonViewId = -1;
	public int kills;
	public int team = -1;
	public int deaths;
	public int placement;
}
