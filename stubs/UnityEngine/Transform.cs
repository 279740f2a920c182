// Stand-in for the Unity engine (UnityEngine): the Transform tree (parent, children in sibling order, local and
// world position, rotation and scale) and RectTransform's sizes and anchors. Nothing is laid out or drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }

		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		internal Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>
		/// Moves the transform under parent (null: to the root), last among its siblings. With worldPositionStays the
		/// world position, rotation and scale are kept; otherwise the local ones. Awake/OnEnable or OnDisable follow
		/// when the object becomes active or inactive by it.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform) return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			bool was = gameObject.activeInHierarchy;
			DetachFromParent();
			parentTransform = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				localScale = parent == null ? s : Vector3.Scale(s, Inverse(parent.lossyScale));
			}
			if (gameObject.activeSelf && was != gameObject.activeInHierarchy) Behaviour.ActiveChanged(gameObject, !was);
		}

		internal void DetachFromParent()
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = null;
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		internal Transform[] Children() { return children.ToArray(); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		/// <summary>The child of that name, or the descendant down a path of names parted by '/'.</summary>
		public Transform Find(string n)
		{
			Transform at = this;
			foreach (var part in n.Split('/'))
			{
				at = at.children.Find(c => c.name == part);
				if (at == null) return null;
			}
			return at;
		}

		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null) return;
			var list = parentTransform.children;
			list.Remove(this);
			list.Insert(System.Math.Clamp(index, 0, list.Count), this);
		}

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

		internal Vector3 TransformPoint(Vector3 point)
		{
			var p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			var p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			return Vector3.Scale(Inverse(localScale), Quaternion.Inverse(localRotation) * (p - localPosition));
		}

		static Vector3 Inverse(Vector3 s) { return new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z); }
	}

	/// <summary>
	/// A UI transform: its rectangle is sizeDelta plus the share of the parent's rectangle between the anchors, placed
	/// by the pivot; anchoredPosition is the pivot's place from the anchors' reference point, kept in localPosition.
	/// </summary>
	public partial class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get; set; }

		public enum Axis { Horizontal, Vertical }

		/// <summary>Makes the rectangle that size along the axis, the anchors kept.</summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var pr = ParentRect;
			var s = sizeDelta;
			if (axis == Axis.Horizontal) s.x = size - pr.width * (anchorMax.x - anchorMin.x);
			else s.y = size - pr.height * (anchorMax.y - anchorMin.y);
			sizeDelta = s;
		}

		Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(); } }

		public Rect rect
		{
			get
			{
				var pr = ParentRect;
				var size = new Vector2(pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				return new Vector2(pr.xMin + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.yMin + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get { var p = localPosition; var r = AnchorReference; return new Vector2(p.x - r.x, p.y - r.y); }
			set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
		}
	}
}
