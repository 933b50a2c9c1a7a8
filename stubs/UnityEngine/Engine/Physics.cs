// Stand-in of the Unity engine: colliders, rays and Physics. There is no physics scene: a collider
// keeps its values, and a ray (as the UI camera casts it, straight into the screen) hits the box
// colliders whose face it passes through.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 mOrigin;
		private Vector3 mDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			mOrigin = origin;
			mDirection = direction.normalized;
		}

		public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
		public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }

	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		/// <summary>The nearest active box collider of the layers whose face, across the ray, holds the ray's origin.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Vector3 center = box.transform.TransformPoint(box.center);
				Vector3 half = Vector3.Scale(box.transform.lossyScale, box.size) * 0.5f;
				float distance = center.z - ray.origin.z;
				if (Mathf.Abs(ray.origin.x - center.x) > Mathf.Abs(half.x) || Mathf.Abs(ray.origin.y - center.y) > Mathf.Abs(half.y)
					|| distance < 0f || distance > maxDistance || (hitInfo.collider != null && distance >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { collider = box, distance = distance, point = new Vector3(ray.origin.x, ray.origin.y, center.z) };
			}
			return hitInfo.collider != null;
		}
	}
}
