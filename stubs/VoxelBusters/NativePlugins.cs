// Stand-in for the native-plugins asset's dialogs and share sheet (no phone here): prints what opens; NPBinding.Answer(label) answers the most recent open one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eShareResult { CLOSED, SHARED }

	public interface IShareView { }

	public class ShareView : IShareView
	{
		public string Text { get; set; }
		public string URL { get; set; }
		public Texture2D Image { get; private set; }
		public void AttachImage(Texture2D texture) { Image = texture; }
	}

	public class ShareSheet : ShareView { }

	public class UI
	{
		public delegate void AlertDialogCompletion(string _buttonPressed);

		public void SetPopoverPointAtLastTouchPosition() { }

		public void ShowAlertDialogWithMultipleButtons(string _title, string _message, string[] _buttonsList, AlertDialogCompletion _onCompletion)
		{
			string[] buttons = _buttonsList ?? new string[0];
			EngineLoop.Out.WriteLine("dialog: " + _title + ": " + _message + " [" + string.Join("] [", buttons) + "]");
			NPBinding.Open(label =>
			{
				string b = Array.Find(buttons, x => string.Equals(x, label, StringComparison.OrdinalIgnoreCase));
				if (b == null) return false;
				if (_onCompletion != null) Later.Safe(() => _onCompletion(b));
				return true;
			});
		}
	}

	public class Sharing
	{
		public delegate void SharingCompletion(eShareResult _result);

		public void ShowView(IShareView _shareView, SharingCompletion _onCompletion)
		{
			var v = _shareView as ShareView;
			EngineLoop.Out.WriteLine("share: " + (v == null ? "" : v.Text + (v.URL != null ? " " + v.URL : "") + (v.Image != null ? " (image attached)" : ""))
				+ " [" + string.Join("] [", Enum.GetNames(typeof(eShareResult))) + "]");
			NPBinding.Open(label =>
			{
				eShareResult r;
				if (!Enum.TryParse(label, true, out r) || !Enum.IsDefined(typeof(eShareResult), r)) return false;
				if (_onCompletion != null) Later.Safe(() => _onCompletion(r));
				return true;
			});
		}
	}

	public static class NPBinding
	{
		static readonly List<Func<string, bool>> open = new List<Func<string, bool>>();
		static readonly UI ui = new UI();
		static readonly Sharing sharing = new Sharing();

		public static UI UI { get { return ui; } }
		public static Sharing Sharing { get { return sharing; } }

		internal static void Open(Func<string, bool> answer) { open.Add(answer); }

		// Answers the most recent open dialog or share sheet that has this label (a dialog button, or SHARED/CLOSED); false when none does.
		public static bool Answer(string label)
		{
			for (int i = open.Count - 1; i >= 0; i--)
			{
				var a = open[i];
				open.RemoveAt(i);
				if (a(label)) return true;
				open.Insert(i, a);
			}
			return false;
		}
	}
}

namespace VoxelBusters.NativePlugins.Internal
{
	// src only imports this namespace; a type makes it exist.
	public static class NamespacePlaceholder { }
}
