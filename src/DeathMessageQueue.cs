/// <summary>The kill feed: a message queue of eliminations, two seconds each.</summary>
public class DeathMessageQueue : MessageQueue {
	const float duration = 2f;

	public void Enqueue(string killer, string killee) {
		Enqueue(string.Format("{0} eliminated {1}", killer, killee), duration);
	}

	public void EnqueueBoundsDeath(string player) {
		Enqueue(string.Format("{0} was lost to the zone", player), duration);
	}
}
