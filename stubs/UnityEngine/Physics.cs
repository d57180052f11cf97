// Stand-in for the Unity engine: Rigidbody, colliders, Collision, Ray and Plane (physics not rebuilt: bodies and colliders hold their values; Ray and Plane maths are real).
namespace UnityEngine
{
	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	/// <summary>
	/// A body's values. No physics step runs: a force changes the velocity at once, nothing moves
	/// the body by its velocity.
	/// </summary>
	public class Rigidbody : Component
	{
		[SerializeField] private float mass_ = 1.0f;

		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }

		public float mass
		{
			get { return mass_; }
			set { mass_ = value; }
		}

		/// <summary>
		/// A force over one physics step: velocity += force / mass * fixedDeltaTime (none on a
		/// kinematic body), kept off the frozen axes.
		/// </summary>
		public void AddForce(Vector3 force)
		{
			if (isKinematic)
			{
				return;
			}
			Vector3 v = velocity + force * (Time.fixedDeltaTime / mass_);
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0)
			{
				v.x = velocity.x;
			}
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0)
			{
				v.y = velocity.y;
			}
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0)
			{
				v.z = velocity.z;
			}
			velocity = v;
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}
	}

	public class Collider : Component
	{
		[SerializeField] private bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set { enabled_ = value; }
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 size_ = Vector3.one;

		public Vector3 size
		{
			get { return size_; }
			set { size_ = value; }
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] private float radius_ = 0.5f;

		public float radius
		{
			get { return radius_; }
			set { radius_ = value; }
		}
	}

	public class MeshCollider : Collider
	{
		[SerializeField] private Mesh shared_mesh_;

		public Mesh sharedMesh
		{
			get { return shared_mesh_; }
			set { shared_mesh_ = value; }
		}
	}

	public struct ContactPoint
	{
		private Vector3 point_;

		/// <summary>
		/// A contact at `point` (the host or a test makes it for a collision it sends).
		/// </summary>
		public ContactPoint(Vector3 point)
		{
			point_ = point;
		}

		public Vector3 point { get { return point_; } }
	}

	/// <summary>
	/// What an OnCollision message carries; the host or a test builds it when it sends one.
	/// </summary>
	public class Collision
	{
		private GameObject game_object_;
		private Vector3 relative_velocity_;
		private ContactPoint[] contacts_;

		public Collision(GameObject other, Vector3 relativeVelocity, params ContactPoint[] contacts)
		{
			game_object_ = other;
			relative_velocity_ = relativeVelocity;
			contacts_ = contacts ?? new ContactPoint[0];
		}

		/// <summary>
		/// The other object of the collision.
		/// </summary>
		public GameObject gameObject { get { return game_object_; } }
		public Transform transform { get { return game_object_ == null ? null : game_object_.transform; } }
		public Vector3 relativeVelocity { get { return relative_velocity_; } }
		public ContactPoint[] contacts { get { return contacts_; } }
	}

	public struct Ray
	{
		private Vector3 origin_;
		private Vector3 direction_;

		public Ray(Vector3 origin, Vector3 direction)
		{
			origin_ = origin;
			direction_ = direction.normalized;
		}

		public Vector3 origin { get { return origin_; } }
		public Vector3 direction { get { return direction_; } }
	}

	public struct Plane
	{
		private Vector3 normal_;
		private float distance_;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal_ = inNormal.normalized;
			distance_ = -Vector3.Dot(normal_, inPoint);
		}

		/// <summary>
		/// Where the ray meets the plane: enter is the distance along the ray; false when the ray
		/// runs parallel or the plane lies behind its origin.
		/// </summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, normal_);
			float ndot = -Vector3.Dot(ray.origin, normal_) - distance_;
			if (Mathf.Approximately(vdot, 0.0f))
			{
				enter = 0.0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0.0f;
		}
	}
}
