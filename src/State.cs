using System.Collections.Generic;

/// <summary>A named state of a SimpleFSM with the jobs that run while it is the current one.</summary>
[System.Serializable]
public class State {
	public string name;
	List<Job> jobs = new List<Job>();

	public State(string name) {
		this.name = name;
	}

	public void AddJob(Job job) {
		jobs.RemoveAll(j => !j.running);
		jobs.Add(job);
	}

	public void ClearJobs() {
		foreach (Job j in jobs) j.Kill();
		jobs.Clear();
	}
}
