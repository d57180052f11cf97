// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local and world placement).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children_ = new List<Transform>();
		Transform parent_;
		Vector3 local_position_ = Vector3.zero;
		Quaternion local_rotation_ = Quaternion.identity;
		Vector3 local_scale_ = Vector3.one;

		internal void CopyLocalTo(Transform t)
		{
			t.local_position_ = local_position_;
			t.local_rotation_ = local_rotation_;
			t.local_scale_ = local_scale_;
			var from = this as RectTransform;
			var to = t as RectTransform;
			if(from != null && to == null)
			{
				t.gameObject.AddComponent<RectTransform>();
				to = (RectTransform)t.gameObject.transform;
			}
			if(from != null)
			{
				from.CopyRectTo(to);
			}
		}

		// Puts another Transform (a RectTransform) in this one's place in the hierarchy.
		internal void ReplaceWith(Transform t)
		{
			t.Attach(gameObject);
			CopyLocalTo(t);
			t.parent_ = parent_;
			if(parent_ != null)
			{
				parent_.children_[parent_.children_.IndexOf(this)] = t;
			}
			t.children_.AddRange(children_);
			foreach(var c in children_)
			{
				c.parent_ = t;
			}
			children_.Clear();
		}

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return parent_ == null ? this : parent_.root; }
		}

		public int childCount
		{
			get { return children_.Count; }
		}

		public Transform GetChild(int index)
		{
			return children_[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children_.ToArray().GetEnumerator();
		}

		internal void SetParentRaw(Transform p)
		{
			if(parent_ != null)
			{
				parent_.children_.Remove(this);
			}
			parent_ = p;
			if(p != null)
			{
				p.children_.Add(this);
			}
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if(p == parent_)
			{
				return;
			}
			var pos = position;
			var rot = rotation;
			var scale = lossyScale;
			if(parent_ == null && p != null)
			{
				SceneManagement.SceneManager.DetachRoot(gameObject);
			}
			SetParentRaw(p);
			if(p == null)
			{
				gameObject.scene_ = SceneManagement.SceneManager.GetActiveScene();
			}
			if(worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				local_scale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			gameObject.RefreshActive(false);
		}

		static float Div(float a, float b)
		{
			return b == 0.0f ? a : a / b;
		}

		public void SetSiblingIndex(int index)
		{
			if(parent_ == null)
			{
				return;
			}
			parent_.children_.Remove(this);
			parent_.children_.Insert(Mathf.Clamp(index, 0, parent_.children_.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public Transform Find(string path)
		{
			var t = this;
			foreach(var part in path.Split('/'))
			{
				Transform found = null;
				foreach(var c in t.children_)
				{
					if(c.gameObject.name == part)
					{
						found = c;
						break;
					}
				}
				if(found == null)
				{
					return null;
				}
				t = found;
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		// ---- Placement ------------------------------------------------------------

		public Vector3 localPosition
		{
			get { return local_position_; }
			set { local_position_ = value; }
		}

		public Quaternion localRotation
		{
			get { return local_rotation_; }
			set { local_rotation_ = value; }
		}

		public Vector3 localScale
		{
			get { return local_scale_; }
			set { local_scale_ = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return local_rotation_.eulerAngles; }
			set { local_rotation_ = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parent_ == null ? local_position_ : parent_.TransformPoint(local_position_); }
			set { local_position_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? local_rotation_ : parent_.rotation * local_rotation_; }
			set { local_rotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parent_ == null ? local_scale_ : Vector3.Scale(parent_.lossyScale, local_scale_); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			var world = local_rotation_ * Vector3.Scale(local_scale_, p) + local_position_;
			return parent_ == null ? world : parent_.TransformPoint(world);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var local = parent_ == null ? p : parent_.InverseTransformPoint(p);
			var v = Quaternion.Inverse(local_rotation_) * (local - local_position_);
			return new Vector3(Div(v.x, local_scale_.x), Div(v.y, local_scale_.y), Div(v.z, local_scale_.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 euler)
		{
			Rotate(euler, Space.Self);
		}

		public void Rotate(Vector3 euler, Space relativeTo)
		{
			var q = Quaternion.Euler(euler);
			if(relativeTo == Space.Self)
			{
				local_rotation_ = local_rotation_ * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(Vector3 axis, float angle)
		{
			local_rotation_ = local_rotation_ * Quaternion.AngleAxis(angle, axis);
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z));
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 world_position)
		{
			LookAt(world_position, Vector3.up);
		}

		public void LookAt(Vector3 world_position, Vector3 world_up)
		{
			var dir = world_position - position;
			if(dir.sqrMagnitude > 0.0f)
			{
				rotation = Quaternion.LookRotation(dir, world_up);
			}
		}
	}

	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// anchoredPosition here is only the x and y of localPosition, whatever the anchors and the
		/// parent's size, unlike Unity, which measures it from the anchors' reference point to the
		/// pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get; set; } = new Vector2(100.0f, 100.0f);

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// offsetMin and offsetMax are plain stored values in this stub and move nothing; in Unity
		/// they are worked out from anchoredPosition, sizeDelta and pivot, and setting them changes
		/// those.
		/// </summary>
		public Vector2 offsetMin { get; set; }

		public Vector2 offsetMax { get; set; }

		/// <summary>
		/// The rect here always takes sizeDelta as its size, unlike Unity, where anchors that
		/// stretch add part of the parent's size.
		/// </summary>
		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		internal void CopyRectTo(RectTransform t)
		{
			t.sizeDelta = sizeDelta;
			t.anchorMin = anchorMin;
			t.anchorMax = anchorMax;
			t.pivot = pivot;
			t.offsetMin = offsetMin;
			t.offsetMax = offsetMax;
		}
	}
}
