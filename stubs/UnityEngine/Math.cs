// Stand-in for the Unity engine's math types (Vector3, Quaternion, Ray): only the members that the
// card scripts and the other stand-ins call.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)System.Math.Sqrt(Dot(this, this)); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        /// <summary>
        /// Moves current toward target by at most maxDistanceDelta, without passing it.
        /// </summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            if (distance <= maxDistanceDelta || distance == 0)
            {
                return target;
            }
            return current + toTarget * (maxDistanceDelta / distance);
        }
    }

    /// <summary>
    /// Holds a rotation as Euler angles in degrees, each in 0..360; rotations are not composed.
    /// </summary>
    public struct Quaternion
    {
        readonly Vector3 angles;

        internal Quaternion(Vector3 eulerAngles)
        {
            angles = new Vector3(Wrap(eulerAngles.x), Wrap(eulerAngles.y), Wrap(eulerAngles.z));
        }

        public Vector3 eulerAngles
        {
            get { return angles; }
        }

        /// <summary>
        /// The rotation that turns the forward axis (+z) toward the direction, upright: yaw about
        /// y, then pitch, positive downward.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            float length = forward.magnitude;
            if (length == 0)
            {
                return new Quaternion();
            }
            double degrees = 180 / System.Math.PI;
            float pitch = (float)(-System.Math.Asin(forward.y / length) * degrees);
            float yaw = (float)(System.Math.Atan2(forward.x, forward.z) * degrees);
            return new Quaternion(new Vector3(pitch, yaw, 0));
        }

        static float Wrap(float angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction * (1 / direction.magnitude);
        }
    }
}
