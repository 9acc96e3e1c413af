/*
 * Static helpers used across the game. They cover a character substitution cipher, weighted random
 * picks and shuffling, transform-hierarchy searches and layer setting, time and ordinal
 * formatting, and HTTP status parsing for WWW requests. They also parse query strings, generate
 * and check seven-character short IDs, and widen mesh bounds in AR.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Util
{
	private static readonly Regex _regex = new Regex(@"[?|&]([\w\.]+)=([^?|^&]+)");

	/// <summary>
	/// Each character found in the table becomes the one 39 places further on, wrapping at 78.
	/// Characters not in the table pass through unchanged, and null is treated as an empty string.
	/// </summary>
	public static string Rot39(string input)
	{
		string input2 = "QDXkW<_(V?cqK.lJ>-*y&zv9prf8biYCFeMxBm6ZnG3H4OuS1UaI5TwtoA#Rs!,7d2@L^gNhj)EP$0";
		char[] array = (input ?? string.Empty).ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			int num = input2.IndexOf(array[i]);
			array[i] = ((num >= 0) ? input2[(num + 39) % 78] : array[i]);
		}
		return new string(array);
	}

	/// <summary>
	/// Rolls a value in [0, total] and walks the running sum of weights. With weights {1, 3}, total
	/// is 4; a roll of 2.5 passes 1 and lands under 4, returning choices[1]. choices needs at least
	/// as many entries as weights. choices[0] is the fallback if no running sum reaches the roll.
	/// </summary>
	public static T WeightedChoice<T>(float[] weights, params T[] choices)
	{
		float total = 0f;
		foreach (float weight in weights)
		{
			total += weight;
		}
		float roll = Random.Range(0f, total);
		total = 0f;
		for (int j = 0; j < weights.Length; j++)
		{
			total += weights[j];
			if (roll <= total)
			{
				return choices[j];
			}
		}
		return choices[0];
	}

	public static void SetLayerRecursively(GameObject gameObject, int newLayer)
	{
		if (null == gameObject)
		{
			return;
		}
		gameObject.layer = newLayer;
		foreach (Transform item in gameObject.transform)
		{
			if (null == item)
			{
				continue;
			}
			SetLayerRecursively(item.gameObject, newLayer);
		}
	}

	public static float AngleSigned(Vector3 v0, Vector3 v1, Vector3 n)
	{
		// Atan2 of the triple product against the dot product gives an angle whose sign is set by
		// n, converted to degrees. For example, x to z about up gives -90.
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v0, v1)), Vector3.Dot(v0, v1)) * 57.29578f;
	}

	/// <summary>
	/// Searches depth-first. Each child's own name is checked before its subtree, and the first hit
	/// ends the search; the result is null when nothing matches.
	/// </summary>
	public static Transform FindChildRecursive(Transform transform, string name)
	{
		if (transform.name == name)
		{
			return transform;
		}
		Transform found = null;
		foreach (Transform item in transform)
		{
			if (item.name == name)
			{
				found = item;
				break;
			}
			if (item.childCount > 0)
			{
				found = FindChildRecursive(item, name);
				if (found)
				{
					break;
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Builds the list in post-order: descendants are added before their parent, so the root ends
	/// up last.
	/// </summary>
	public static void GetTransformList(Transform transform, List<Transform> tList)
	{
		foreach (Transform item in transform)
		{
			GetTransformList(item, tList);
		}
		tList.Add(transform);
	}

	/// <summary>
	/// 3725 seconds gives 1:02:05 with hours, or 62:05 without. Zero or negative time gives 0:00 in
	/// both modes.
	/// </summary>
	public static string TimeToString(float time, bool includeHour = true)
	{
		string result = string.Empty;
		if (time <= 0f)
		{
			result = "0:00";
		}
		else if (!includeHour)
		{
			int minutes = Mathf.FloorToInt(time / 60f);
			int seconds = Mathf.FloorToInt(time) % 60;
			result = minutes + ":" + seconds.ToString().PadLeft(2, '0');
		}
		else if (includeHour)
		{
			int hours = Mathf.FloorToInt(time / 3600f);
			int minutes = Mathf.FloorToInt(time) % 3600 / 60;
			int seconds = Mathf.FloorToInt(time) % 60;
			result = hours + ":" + minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0');
		}
		return result;
	}

    public static string OrdinalSuffix(int number)
    {
        // 11, 12 and 13 take th despite their last digits, so 21 gives 21st and 112 gives 112th.
        // Negative input keeps negative remainders, so -1 gives -1th.
        int lastDigit = number % 10;
        int lastTwoDigits = number % 100;
        if (lastDigit == 1 && lastTwoDigits != 11)
        {
            return string.Format("{0}st", number);
        }
        if (lastDigit == 2 && lastTwoDigits != 12)
        {
            return string.Format("{0}nd", number);
        }
        if (lastDigit == 3 && lastTwoDigits != 13)
        {
            return string.Format("{0}rd", number);
        }
        return string.Format("{0}th", number);
    }

	public static int GetResponseCode(WWW request)
	{
		int result = 0;
		// Returns 0 and logs an error when the headers or their STATUS entry are missing.
		if (request.responseHeaders == null)
		{
			Debug.LogError("no response headers.");
		}
		else if (!request.responseHeaders.ContainsKey("STATUS"))
		{
			Debug.LogError("response headers has no STATUS.");
		}
		else
		{
			result = ParseResponseCode(request.responseHeaders["STATUS"]);
		}
		return result;
	}

	private static int ParseResponseCode(string statusLine)
	{
		int result = 0;
		// Expects status lines like HTTP/1.1 404 Not Found and returns the second field, 404.
		// Fewer than three fields, or a non-numeric code, gives 0.
		string[] fields = statusLine.Split(' ');
		if (fields.Length < 3)
		{
			Debug.LogError("invalid response status: " + statusLine);
		}
		else if (!int.TryParse(fields[1], out result))
		{
			Debug.LogError("invalid response code: " + fields[1]);
		}
		return result;
	}

	public static Dictionary<string, string> ParseQueryString(System.Uri uri)
	{
		// Each match is a key of word characters or dots after ? or &, and a value running up to
		// the next ?, &, | or ^. A repeated key makes Dictionary.Add throw.
		Match match = _regex.Match(uri.PathAndQuery);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		while (match.Success)
		{
			parameters.Add(match.Groups[1].Value, match.Groups[2].Value);
			match = match.NextMatch();
		}
		return parameters;
	}

	public static Transform FindDeepChild(Transform parent, string childName)
	{
		// Checks direct children through Transform.Find before descending into each child in turn.
		Transform found = parent.Find(childName);
		if (found != null)
		{
			return found;
		}
		foreach (Transform item in parent)
		{
			if (item != parent)
			{
				found = FindDeepChild(item, childName);
				if (found != null)
				{
					return found;
				}
			}
		}
		return null;
	}

	public static void Shuffle<T>(IList<T> list)
	{
		// This is a Fisher–Yates shuffle. Random.Range's int upper bound is exclusive, so last + 1
		// lets an element stay where it is.
		int last = list.Count;
		while (last > 1)
		{
			last--;
			int index = Random.Range(0, last + 1);
			T value = list[index];
			list[index] = list[last];
			list[last] = value;
		}
	}

	private const string idLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ";

	private const string idNumbers = "23456789";

	private const int idLength = 7;

	public static string CreateShortId()
	{
		// Builds seven characters with digits at positions 2 and 6, e.g. KX4TRW9. The character
		// sets leave out I, O, 0 and 1.
		string id = string.Empty;
		for (int i = 0; i < idLength; i++)
		{
			if (i == 2 || i == 6)
			{
				id += idNumbers[Random.Range(0, idNumbers.Length)];
			}
			else
			{
				id += idLetters[Random.Range(0, idLetters.Length)];
			}
		}
		return id;
	}

	public static char FilterShortIdInput(char inputChar)
	{
		// Letters are uppercased before the check, and anything outside both sets, such as o,
		// returns the null character.
		if (idLetters.Contains(char.ToUpper(inputChar).ToString()))
		{
			return char.ToUpper(inputChar);
		}
		if (idNumbers.Contains(inputChar.ToString()))
		{
			return inputChar;
		}
		return '\0';
	}

	public static bool IsValidShortId(string id)
	{
		// The check is case-sensitive: lowercase letters fail because only the uppercase set is
		// tested.
		if (string.IsNullOrEmpty(id) || id.Length != idLength)
		{
			return false;
		}
		for (int i = 0; i < idLength; i++)
		{
			if (i == 2 || i == 6)
			{
				if (!idNumbers.Contains(id[i].ToString()))
				{
					return false;
				}
			}
			else if (!idLetters.Contains(id[i].ToString()))
			{
				return false;
			}
		}
		return true;
	}

	private static Bounds maxBounds = new Bounds(Vector3.zero, Vector3.one * 10000f);

	public static void MaximizeBoundsForAR(GameObject gameObject)
	{
		// Outside AR mode, meshes keep their bounds. In AR, every MeshFilter below the object,
		// inactive ones included, gets a 10000-unit cube centred at the origin.
		if (!ArMatchManager.inArMode)
		{
			return;
		}
		foreach (MeshFilter meshFilter in gameObject.GetComponentsInChildren<MeshFilter>(true))
		{
			meshFilter.mesh.bounds = maxBounds;
		}
	}
}
