using UnityEngine;

/// <summary>
/// The tutorial match: present only in the tutorial's scene, it marks the match as a tutorial and
/// shows one prompt per step (move, shoot, pick up armour, pick up an SMG) until all are done; then
/// the play zone starts and the last prompt shows.
/// </summary>
public class TutorialManager : MonoBehaviour {
	public Transform zoneStartPosition;
	[SerializeField] GameObject[] prompts = new GameObject[0];
	[SerializeField] float moveDistance = 15f, shootSeconds = 2f;
	float moved, shot;
	bool armor, smg;
	static TutorialManager instance;

	public static TutorialManager Current() {
		return instance;
	}

	void Awake() {
		instance = this;
		MatchManager.isInTutorial = true;
	}

	void OnDestroy() {
		MatchManager.isInTutorial = false;
	}

	public void PlayerMoved(float distance) {
		moved += distance;
	}

	public void PlayerShot(float seconds) {
		shot += seconds;
	}

	public void PlayerPickedUpArmor() {
		armor = true;
	}

	public void PlayerPickedUpSMG() {
		smg = true;
	}

	int Step() {
		return moved < moveDistance ? 0 : shot < shootSeconds ? 1 : !armor ? 2 : !smg ? 3 : 4;
	}

	public bool ShouldDoPlayZone() {
		return Step() == 4;
	}

	void Update() {
		int step = Step();
		for (int i = 0; i < prompts.Length; i++) prompts[i].SetActive(i == step);
	}

	/// <summary>Ends the tutorial match (back to the start menu), remembering a completed one.</summary>
	public void QuitTutorial(bool completed) {
		if (completed) PlayerPrefs.SetInt("tutorialCompleted", 1);
		MatchManager.Instance().EndMatch();
	}
}
