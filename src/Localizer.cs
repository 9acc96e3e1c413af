using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Texts by id ("gr_###"), read once from Localization.txt ("id=text" lines) that ships beside
/// the code. {0}, {1}... in a text take the arguments; toUpper gives the text in capitals.
/// </summary>
public static class Localizer {
  [Serializable]
  public class Entry {
    public string en;
  }

  private static Dictionary<string, string> texts;

  public static string String(string id, bool toUpper = false, params string[] args) {
    if (texts == null) {
      texts = new Dictionary<string, string>();
      foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Localization.txt"))) {
        int eq = line.IndexOf('=');
        if (eq > 0)
          texts[line.Substring(0, eq)] = line.Substring(eq + 1);
      }
    }
    string text;
    if (!texts.TryGetValue(id, out text))
      text = id;
    if (args != null && args.Length > 0)
      text = string.Format(text, args);
    return toUpper ? text.ToUpperInvariant() : text;
  }

  public static string Translate(Entry e) {
    return e == null || e.en == null ? string.Empty : e.en;
  }
}
