using System.Collections.Generic;
using UnityEngine;

/// <summary>The on-device debug log: keeps the latest messages, each with its colour, for the debug overlay.</summary>
public static class DebugWindow {
	public const int MaxMessages = 50;
	public static readonly List<KeyValuePair<string, Color>> messages = new List<KeyValuePair<string, Color>>();

	public static void PrintMessage(string message, Color color) {
		messages.Add(new KeyValuePair<string, Color>(message, color));
		if (messages.Count > MaxMessages) messages.RemoveAt(0);
	}
}
