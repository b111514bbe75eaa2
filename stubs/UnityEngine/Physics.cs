/*
 * Stand-in for the Unity engine: colliders, rays and raycasts. There is no physics scene here:
 * colliders keep their values and raycasts test the boxes of active BoxColliders. Layers: Unity's
 * built-in ones and the project's own (Card, BattlefieldGround).
 */
using System;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 originValue;
		Vector3 directionValue;

		public Ray(Vector3 origin, Vector3 direction)
		{
			originValue = origin;
			directionValue = direction.normalized;
		}

		public Vector3 origin
		{
			get { return originValue; }
			set { originValue = value; }
		}

		public Vector3 direction
		{
			get { return directionValue; }
			set { directionValue = value.normalized; }
		}

		public Vector3 GetPoint(float distance)
		{
			return originValue + directionValue * distance;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}

	public struct LayerMask
	{
		int mask;

		public int value
		{
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			return new LayerMask { mask = intVal };
		}

		public static int NameToLayer(string layerName)
		{
			switch (layerName)
			{
				case "Default": return 0;
				case "TransparentFX": return 1;
				case "Ignore Raycast": return 2;
				case "Water": return 4;
				case "UI": return 5;
				case "Card": return 8;
				case "BattlefieldGround": return 9;
				default: return -1;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			// Rotation is ignored here: the box is size scaled by lossyScale, while Unity gives
			// the world axis-aligned box around the rotated collider.
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 offset { get; set; }

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(offset), Vector3.Scale(new Vector3(size.x, size.y, 0f), transform.lossyScale)); }
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			// Every layer is tested here, where Unity's default mask leaves out Ignore Raycast.
			return Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, -1);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			bool hit = false;
			foreach (Object o in Player.SceneObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				float distance;
				if (Intersect(ray, c.bounds, out distance) && distance <= best)
				{
					best = distance;
					hit = true;
					// The normal stays zero here, where Unity gives the surface normal.
					hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) };
				}
			}
			return hit;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}

		static bool Intersect(Ray ray, Bounds b, out float distance)
		{
			// A ray starting inside a box hits it at distance 0 here, where Unity misses that
			// collider.
			double tMin = 0.0;
			double tMax = double.PositiveInfinity;
			Vector3 min = b.min;
			Vector3 max = b.max;
			for (int i = 0; i < 3; i++)
			{
				double o = ray.origin[i];
				double d = ray.direction[i];
				if (Math.Abs(d) < 1e-9)
				{
					if (o < min[i] || o > max[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				double t1 = (min[i] - o) / d;
				double t2 = (max[i] - o) / d;
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			distance = (float)tMin;
			return tMin <= tMax;
		}
	}
}
