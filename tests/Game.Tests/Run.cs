using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start program does and types commands into it.</summary>
public sealed class Run : IDisposable
{
	public readonly string Data = Path.Combine(Path.GetTempPath(), "br-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();
	// The clock of every run, unless its test set its own: the event (12280, served), the weekday and the random seed follow it.
	static readonly DateTime Pin = new DateTime(2026, 12, 14, 8, 0, 0, DateTimeKind.Utc);
	bool pinned;

	public Run Start(string scene = null)
	{
		if (UnbiasedTime.StandInNow == null)
		{
			UnbiasedTime.StandInNow = Pin;
			pinned = true;
		}
		EngineLoop.Out = output;
		Host.Boot(Data, null, scene);
		return this;
	}

	/// <summary>Types each line; returns what they printed.</summary>
	public string Type(params string[] lines)
	{
		output.GetStringBuilder().Clear();
		foreach (string line in lines)
			Host.Command(line);
		return output.ToString();
	}

	public void Dispose()
	{
		Host.Shutdown();
		EngineLoop.Reset();
		EngineLoop.Out = Console.Out;
		if (pinned)
			UnbiasedTime.StandInNow = null;
		// What a match's objects reset when destroyed, which a test that failed mid-match leaves set: a new start finds them off.
		MatchManager.isInTutorial = false;
		ArMatchManager.inArMode = ArMatchManager.freeze = false;
	}
}
