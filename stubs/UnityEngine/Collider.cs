// Stand-in for UnityEngine.Collider, BoxCollider and SphereCollider (Unity engine): shapes without physics that rays can hit.
// A collider of no known shape (a mesh collider of a placeholder model) is a unit box scaled by its transform.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		// The ray's first entry into the shape (here its bounds) within the distance; a ray starting inside does not hit.
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			float near = 0f, far = distance;
			int axis = -1;
			for (int i = 0; i < 3; i++) {
				float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
				if (Mathf.Abs(d) < 1e-7f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > near) { near = t1; axis = i; }
				if (t2 < far) far = t2;
				if (near > far) return false;
			}
			if (axis < 0) return false;
			Vector3 n = Vector3.zero;
			n[axis] = ray.direction[axis] > 0f ? -1f : 1f;
			return Hit(ray, near, n, out hitInfo);
		}
		protected bool Hit(Ray ray, float t, Vector3 normal, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = this };
			return true;
		}
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.center; }
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class SphereCollider : Collider {
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * transform.lossyScale.x)); } }
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			float r = b.extents.x;
			Vector3 oc = ray.origin - b.center;
			float along = -Vector3.Dot(oc, ray.direction), d2 = oc.sqrMagnitude - along * along;
			if (d2 > r * r || oc.sqrMagnitude <= r * r) return false;
			float t = along - Mathf.Sqrt(r * r - d2);
			return t >= 0f && t <= distance && Hit(ray, t, (ray.GetPoint(t) - b.center).normalized, out hitInfo);
		}
	}
}
