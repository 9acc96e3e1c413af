using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A HUD feed: queued messages are shown one after another in the text, each for its own duration.</summary>
public class MessageQueue : MonoBehaviour {
	[SerializeField] Text text;
	Queue<KeyValuePair<string, float>> queue = new Queue<KeyValuePair<string, float>>();
	float hideAt;

	public void Enqueue(string message, float duration) {
		queue.Enqueue(new KeyValuePair<string, float>(message, duration));
	}

	void Update() {
		if (Time.time < hideAt) return;
		text.enabled = queue.Count > 0;
		if (queue.Count == 0) return;
		var m = queue.Dequeue();
		text.text = m.Key;
		hideAt = Time.time + m.Value;
	}
}
