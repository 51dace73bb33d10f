// Stand-in for the Unity engine's physics: no physics engine runs. Rigidbody keeps its velocity (each frame
// moves its object by it), forces change velocity, wheel colliders keep their settings, raycasts hit nothing.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public Vector3 centerOfMass;
        public bool isKinematic;

        /// <summary>
        /// Velocity changes at once, scaled by Time.deltaTime for Force and Acceleration, and drag
        /// is never applied. Unity gathers forces and applies them in its next physics step, using
        /// the fixed time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
                default: velocity += force / mass * Time.deltaTime; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
        /// <summary>
        /// The position is ignored, so no torque results, unlike Unity.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>What OnCollisionEnter receives; the host makes one from the object that was hit.</summary>
    public class Collision
    {
        readonly ContactPoint contact;
        public Collision(Transform other, Vector3 contactPoint)
        {
            transform = other;
            contact = new ContactPoint { point = contactPoint };
        }
        public Transform transform { get; }
        public ContactPoint GetContact(int index) { return contact; }
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip;
        public float extremumValue;
        public float asymptoteSlip;
        public float asymptoteValue;
        public float stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
        public float forwardSlip;
        public float sidewaysSlip;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float mass = 20f;
        public Vector3 center;
        public float forceAppPointDistance;
        public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public float steerAngle;
        public float motorTorque;
        public float brakeTorque;
        public float rpm;
        bool grounded;
        WheelHit hit;

        public bool GetGroundHit(out WheelHit wheelHit) { wheelHit = hit; return grounded; }

        /// <summary>Sets the ground contact the wheel reports (not in Unity; the host or a test calls it).</summary>
        public void SetGroundHit(bool isGrounded, float forwardSlip, float sidewaysSlip)
        {
            grounded = isGrounded;
            hit = new WheelHit { point = transform.position, forwardSlip = forwardSlip, sidewaysSlip = sidewaysSlip };
        }

        /// <summary>
        /// The pose leaves out suspension travel and wheel spin, which Unity includes.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }

        /// <summary>
        /// Empty here, so the call changes nothing.
        /// </summary>
        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) { }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// Both overloads report no hit whatever the scene holds, whereas Unity tests them against
        /// colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
    }
}
