// Stand-in for UnityEngine's Transform and RectTransform (engine host not available here): the hierarchy and local/world pose maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp = Vector3.zero, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();

		internal Transform() { }

		public bool hasChanged { get; set; } = true;

		public Vector3 localPosition { get { return lp; } set { lp = value; hasChanged = true; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; hasChanged = true; } }
		public Vector3 localScale { get { return ls; } set { ls = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return par == null ? lp : par.TransformPoint(lp); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return par == null ? lr : par.rotation * lr; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = lp + lr * Vector3.Scale(ls, p);
			return par == null ? q : par.TransformPoint(q);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = par == null ? p : par.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(lr) * (q - lp), ls);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
		public Vector3 InverseTransformVector(Vector3 v) { return Div(Quaternion.Inverse(rotation) * v, lossyScale); }

		static Vector3 Div(Vector3 a, Vector3 s)
		{
			return new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.Translate(lp) * Matrix4x4.Rotate(lr) * Matrix4x4.Scale(ls);
				return par == null ? m : par.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = lr * q;
			else rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) axis = TransformDirection(axis);
			rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Space relativeTo) { position = position + (relativeTo == Space.Self ? TransformDirection(translation) : translation); }
		public void Translate(Vector3 translation, Transform relativeTo) { position = position + (relativeTo != null ? relativeTo.TransformDirection(translation) : translation); }

		// ---- hierarchy ----
		public Transform parent { get { return par; } set { SetParent(value, true); } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == par) return;
			for (Transform t = p; t != null; t = t.par)
				if (t == this) return;
			Vector3 wp = position, sc = lossyScale;
			Quaternion wr = rotation;
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p == null ? sc : Div(sc, p.lossyScale);
			}
			hasChanged = true;
			EngineLoop.SyncTree(go);
		}

		public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index) { return kids[index]; }

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.par)
				if (t == p) return true;
			return false;
		}

		/// <summary>
		/// Root transforms always report 0 here, and SetSiblingIndex does nothing for them; Unity
		/// keeps an order among a scene's root objects and lets it be read and changed.
		/// </summary>
		public int GetSiblingIndex() { return par == null ? 0 : par.kids.IndexOf(this); }

		public void SetSiblingIndex(int index)
		{
			if (par == null) return;
			par.kids.Remove(this);
			par.kids.Insert(Math.Max(0, Math.Min(index, par.kids.Count)), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void DetachChildren()
		{
			foreach (Transform k in kids.ToArray()) k.SetParent(null, true);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string s in n.Split('/'))
			{
				Transform f = null;
				foreach (Transform k in t.kids)
					if (k.name == s) { f = k; break; }
				if (f == null) return null;
				t = f;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		internal static bool Matches(Transform t, string[] path, bool rooted)
		{
			for (int i = path.Length - 1; i >= 0; i--, t = t.par)
				if (t == null || t.name != path[i]) return false;
			return !rooted || t == null;
		}

		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);

		Vector2 ParentSize
		{
			get { RectTransform p = par as RectTransform; if (p == null) return new Vector2(Screen.width, Screen.height); Rect r = p.rect; return new Vector2(r.width, r.height); }
		}

		Vector2 AnchorRef
		{
			get
			{
				RectTransform p = par as RectTransform;
				if (p == null) return Vector2.zero;
				Vector2 s = ParentSize;
				return new Vector2(s.x * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x - p.pivot.x), s.y * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y - p.pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get { Vector2 a = AnchorRef; return new Vector2(lp.x - a.x, lp.y - a.y); }
			set { Vector2 a = AnchorRef; localPosition = new Vector3(value.x + a.x, value.y + a.y, lp.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 s = ParentSize;
				float w = sizeDelta.x + s.x * (anchorMax.x - anchorMin.x), h = sizeDelta.y + s.y * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x - sizeDelta.x * pivot.x, a.y - sizeDelta.y * pivot.y); }
			set
			{
				Vector2 o = offsetMin, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
				anchoredPosition = new Vector2(a.x + dx * (1 - pivot.x), a.y + dy * (1 - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x + sizeDelta.x * (1 - pivot.x), a.y + sizeDelta.y * (1 - pivot.y)); }
			set
			{
				Vector2 o = offsetMax, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
				anchoredPosition = new Vector2(a.x + dx * pivot.x, a.y + dy * pivot.y);
			}
		}
	}
}
