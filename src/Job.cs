using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that can be killed, even from inside itself: it runs on a hidden runner object that
/// outlives scene loads, and after Kill no more of it runs.
/// </summary>
public class Job {
	class Runner : MonoBehaviour { }
	static Runner runner;
	IEnumerator routine;
	public bool running { get; private set; }

	public Job(IEnumerator routine, bool startNow = true) {
		this.routine = routine;
		if (startNow) Start();
	}

	public void Start() {
		if (running) return;
		if (runner == null) {
			var go = new GameObject("Jobs");
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		running = true;
		runner.StartCoroutine(Run());
	}

	IEnumerator Run() {
		while (running && routine.MoveNext()) yield return routine.Current;
		running = false;
	}

	public void Kill() {
		running = false;
	}
}
