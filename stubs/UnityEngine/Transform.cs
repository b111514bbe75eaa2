/*
 * Stand-in for the Unity engine: UnityEngine.Transform, position, rotation and scale in a
 * parent/child hierarchy. World values are computed from the local ones through the parents.
 * Find(path) walks child names; on an object made from a placeholder prefab it makes the
 * children that are missing (see Resources). A parent whose children are added, removed or
 * reordered gets OnTransformChildrenChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;

		public bool hasChanged { get; set; }

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentTransform))
			{
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			Transform oldParent = parentTransform;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			else
			{
				Player.RemoveRoot(gameObject);
			}
			parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			else if (!gameObject.isAsset)
			{
				Player.AddRoot(gameObject);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
				localScaleValue = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
			}
			hasChanged = true;
			Player.ParentChanged(this);
			Player.ChildrenChanged(oldParent);
			Player.ChildrenChanged(parent);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		internal void AttachInitial(Transform parent, int index)
		{
			parentTransform = parent;
			if (index < 0 || index > parent.children.Count)
			{
				parent.children.Add(this);
			}
			else
			{
				parent.children.Insert(index, this);
			}
		}

		internal void CopyLocal(Transform from)
		{
			localPositionValue = from.localPositionValue;
			localRotationValue = from.localRotationValue;
			localScaleValue = from.localScaleValue;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part && !child.destroyed)
					{
						next = child;
						break;
					}
				}
				if (next == null && current.gameObject.isPlaceholder)
				{
					next = Placeholders.MakeChild(current, part);
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		[Obsolete]
		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public int GetSiblingIndex()
		{
			return parentTransform == null ? Player.RootIndex(gameObject) : parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// Unity also reorders root objects in the scene, but here a root keeps its place and
			// the call does nothing.
			if (parentTransform == null)
			{
				return;
			}
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
			Player.ChildrenChanged(parentTransform);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPositionValue : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPositionValue); }
			set { localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				// This multiplies the local scales component by component and ignores rotation, so
				// under a rotated parent it can differ from Unity's lossyScale, which takes
				// rotation into account.
				Vector3 s = localScaleValue;
				for (Transform t = parentTransform; t != null; t = t.parentTransform)
				{
					s = Vector3.Scale(s, t.localScaleValue);
				}
				return s;
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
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

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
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

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(direction);
			}
		}
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
