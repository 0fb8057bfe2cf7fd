// Stand-in for the Unity engine's physics and camera (Collider, SphereCollider, Rigidbody,
// Collision, RaycastHit, Physics.Raycast, Camera): the tap ray and the touching cards, nothing more.
// Contacts are made by Engine.Touch and Engine.Part.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal abstract bool Hit(Ray ray, out float distance);
    }

    /// <summary>
    /// A sphere of radius around its object's position.
    /// </summary>
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 offset = ray.origin - transform.position;
            float half = Vector3.Dot(offset, ray.direction);
            float root = half * half - Vector3.Dot(offset, offset) + radius * radius;
            distance = 0;
            if (root < 0)
            {
                return false;
            }
            float spread = (float)System.Math.Sqrt(root);
            distance = -half - spread >= 0 ? -half - spread : -half + spread;
            return distance >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    /// <summary>
    /// What a card is told of the other card it touches.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }

        public Transform transform
        {
            get { return collider.transform; }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest collider of an active object along the ray.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                float distance;
                if (collider.Hit(ray, out distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.collider = collider;
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>
    /// A pinhole camera that looks along +z from its position, whatever its rotation: the screen's
    /// centre is (960, 540) and one unit of view at one unit ahead spans 1000 pixels.
    /// </summary>
    public class Camera : Component
    {
        const float pixels = 1000f;

        /// <summary>
        /// The active camera tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(transform.position, new Vector3((pos.x - 960) / pixels, (pos.y - 540) / pixels, 1));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = position - transform.position;
            return new Vector3(960 + pixels * view.x / view.z, 540 + pixels * view.y / view.z, view.z);
        }
    }
}
