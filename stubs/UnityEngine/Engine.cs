// Stand-in for the Unity engine's player loop and its small services (Time, Input, Random, Debug,
// Application's log, WaitForSeconds, HideInInspector). Engine is not Unity's: it is the handle by
// which the example plays the host, stepping frames, touching and parting cards, tapping, pausing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const int FrameRate = 60;

        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Contact> contacts = new List<Contact>();
        static double now;
        static int frame;
        static bool paused;
        static bool tapped;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public double resumeAt;
        }

        class Contact
        {
            public GameObject a, b;
            public bool entered, parted;
        }

        /// <summary>
        /// Starts a new, empty scene.
        /// </summary>
        public static void Reset()
        {
            scene.Clear();
            doomed.Clear();
            routines.Clear();
            contacts.Clear();
            now = 0;
            frame = 0;
            paused = false;
            tapped = false;
            Application.Clear();
        }

        /// <summary>
        /// One frame: Start for new behaviours, collision messages, Update, coroutines, then
        /// animations and sounds advance and due destructions take effect. Nothing runs while the
        /// application is paused.
        /// </summary>
        public static void Step()
        {
            if (paused)
            {
                return;
            }
            frame++;
            now += 1.0 / FrameRate;
            Time.deltaTime = 1f / FrameRate;
            Input.released = tapped;
            tapped = false;

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (Contact contact in contacts.ToList())
            {
                string message = contact.parted ? "OnCollisionExit" : contact.entered ? "OnCollisionStay" : "OnCollisionEnter";
                contact.entered = true;
                if (contact.parted)
                {
                    contacts.Remove(contact);
                }
                Collide(contact.a, contact.b, message);
                Collide(contact.b, contact.a, message);
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "Update");
            }
            foreach (Routine routine in routines.ToList())
            {
                if (routine.owner.destroyed)
                {
                    routines.Remove(routine);
                }
                else if (routine.frame < frame && Due(routine.resumeAt))
                {
                    Resume(routine);
                }
            }
            foreach (Animation animation in Object.FindObjectsOfType<Animation>())
            {
                animation.Advance(Time.deltaTime);
            }
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
            {
                source.Advance(Time.deltaTime);
            }
            Input.released = false;
            foreach (KeyValuePair<Object, double> entry in doomed.ToList())
            {
                if (Due(entry.Value))
                {
                    doomed.Remove(entry);
                    Remove(entry.Key);
                }
            }
        }

        /// <summary>
        /// The two cards meet: OnCollisionEnter next frame, OnCollisionStay every frame after.
        /// </summary>
        public static void Touch(GameObject a, GameObject b)
        {
            if (Find(a, b) == null)
            {
                contacts.Add(new Contact { a = a, b = b });
            }
        }

        /// <summary>
        /// The two cards separate: OnCollisionExit next frame.
        /// </summary>
        public static void Part(GameObject a, GameObject b)
        {
            Contact contact = Find(a, b);
            if (contact != null)
            {
                contact.parted = true;
            }
        }

        /// <summary>
        /// A tap released at a screen point: GetMouseButtonUp(0) is true during the next frame.
        /// </summary>
        public static void Tap(Vector3 screenPosition)
        {
            Input.mousePosition = screenPosition;
            tapped = true;
        }

        /// <summary>
        /// The application goes to the background or comes back: OnApplicationPause is sent to
        /// every behaviour, and no frame runs while paused.
        /// </summary>
        public static void Pause(bool pause)
        {
            paused = pause;
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                Send(behaviour, "OnApplicationPause", pause);
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target != null)
            {
                doomed.Add(new KeyValuePair<Object, double>(target, now + delay));
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Resume(new Routine { owner = owner, body = body });
        }

        /// <summary>
        /// Whether the game time has reached the moment, frame steps being inexact.
        /// </summary>
        static bool Due(double moment)
        {
            return now + 1e-6 >= moment;
        }

        static Contact Find(GameObject a, GameObject b)
        {
            return contacts.Find(c => (c.a == a && c.b == b) || (c.a == b && c.b == a));
        }

        static void Collide(GameObject self, GameObject other, string message)
        {
            Collision collision = new Collision(other.GetComponent<Collider>());
            foreach (MonoBehaviour behaviour in self.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, collision);
            }
        }

        /// <summary>
        /// Runs the coroutine to its next yield; it resumes after its WaitForSeconds, or next
        /// frame.
        /// </summary>
        static void Resume(Routine routine)
        {
            routines.Remove(routine);
            bool more = false;
            Guard(() => more = routine.body.MoveNext());
            if (more)
            {
                WaitForSeconds wait = routine.body.Current as WaitForSeconds;
                routine.frame = frame;
                routine.resumeAt = now + (wait == null ? 0 : wait.seconds);
                routines.Add(routine);
            }
        }

        static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                Guard(() => method.Invoke(behaviour, args));
            }
        }

        /// <summary>
        /// As in the engine, a script's exception is logged and the frame goes on.
        /// </summary>
        static void Guard(System.Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                System.Exception cause = e is TargetInvocationException ? e.InnerException : e;
                Application.Log(cause.GetType().Name + ": " + cause.Message, LogType.Exception);
            }
        }

        static void Remove(Object target)
        {
            target.destroyed = true;
            GameObject gameObject = target as GameObject;
            if ((object)gameObject == null)
            {
                return;
            }
            scene.Remove(gameObject);
            foreach (GameObject child in scene.Where(o => ReferenceEquals(o.transform.parent, gameObject.transform)).ToList())
            {
                Remove(child);
            }
            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool released;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && released;
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>
        /// The maximum is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return generator.Next(minInclusive, maxExclusive);
        }

        /// <summary>
        /// Both ends are included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (float)(generator.Next() / (double)(int.MaxValue - 1));
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Log(message == null ? "Null" : message.ToString(), LogType.Log);
        }
    }

    public enum LogType
    {
        Exception,
        Log
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Log(string condition, LogType type)
        {
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, "", type);
            }
        }

        internal static void Clear()
        {
            logMessageReceived = null;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class HideInInspectorAttribute : System.Attribute
    {
    }
}
