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

	public Run Start(string scene = null)
	{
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
	}
}
