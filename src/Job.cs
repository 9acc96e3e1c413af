using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that can be killed, even from inside itself: after Kill no more of it runs. It starts
/// on the next frame (so jobs that change their state machine's state at once can't loop within a
/// frame) and runs on a hidden runner object of the current scene, so a scene load ends every job.
/// </summary>
public class Job {
	class Runner : MonoBehaviour { }
	static Runner runner;
	Runner host;
	IEnumerator routine;
	bool alive;

	public bool running {
		get { return alive && host != null; }
	}

	public Job(IEnumerator routine, bool startNow = true) {
		this.routine = routine;
		if (startNow) Start();
	}

	public void Start() {
		if (running) return;
		if (runner == null) runner = new GameObject("Jobs").AddComponent<Runner>();
		host = runner;
		alive = true;
		host.StartCoroutine(Run());
	}

	IEnumerator Run() {
		yield return null;
		while (alive && routine.MoveNext()) yield return routine.Current;
		alive = false;
	}

	public void Kill() {
		alive = false;
	}
}
