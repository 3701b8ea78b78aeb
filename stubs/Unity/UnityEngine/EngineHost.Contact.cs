// Stand-in for the Unity engine's contact reporting (the engine is not on this machine): the host delivers a contact, both sides get the messages.

namespace UnityEngine
{
    public enum ContactPhase { Enter, Stay, Exit }

    public static partial class EngineHost
    {
        // A contact between two colliders: OnTrigger* when either is a trigger, else OnCollision*, sent to each
        // side's object and to the object of its rigidbody, each time telling about the other side.
        public static void Contact(Collider a, Collider b, ContactPhase phase)
        {
            if (!a || !b) return;
            bool trigger = a.isTrigger || b.isTrigger;
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                object arg = other;
                if (!trigger)
                {
                    var point = (self.transform.position + other.transform.position) * 0.5f;
                    var normal = (self.transform.position - other.transform.position).normalized;
                    var selfBody = self.attachedRigidbody;
                    var otherBody = other.attachedRigidbody;
                    arg = new Collision
                    {
                        collider = other,
                        relativeVelocity = (otherBody ? otherBody.velocity : Vector3.zero) - (selfBody ? selfBody.velocity : Vector3.zero),
                        contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } },
                    };
                }
                Deliver(self.gameObject, self.attachedRigidbody ? self.attachedRigidbody.gameObject : null, message, arg);
            }
        }

        // The same for 2D colliders: OnTrigger*2D or OnCollision*2D.
        public static void Contact(Collider2D a, Collider2D b, ContactPhase phase)
        {
            if (!a || !b) return;
            bool trigger = a.isTrigger || b.isTrigger;
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                object arg = trigger ? other : new Collision2D { collider = other };
                Deliver(self.gameObject, self.attachedRigidbody ? self.attachedRigidbody.gameObject : null, message, arg);
            }
        }

        static void Deliver(GameObject go, GameObject bodyObject, string message, object arg)
        {
            if (go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (bodyObject && bodyObject != go && bodyObject.activeInHierarchy) bodyObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
