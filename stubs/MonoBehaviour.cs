// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal const int AwakeMessage = 0;
        internal const int StartMessage = 1;
        internal const int UpdateMessage = 2;
        internal const int LateUpdateMessage = 3;

        /// <summary>
        /// Only these four messages are ever looked up; unlike Unity, nothing here sends OnEnable,
        /// OnDisable, OnDestroy or other messages.
        /// </summary>
        private static readonly string[] messageNames = { "Awake", "Start", "Update", "LateUpdate" };
        private static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        internal bool started;
        internal bool awoken;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            Coroutine c = new Coroutine(this, routine);
            c.Step();
            if (!c.finished && !c.stopped)
            {
                Host.coroutines.Add(c);
            }
            return c;
        }

        internal void Wake()
        {
            if (!awoken && !destroyed && gameObject.activeInHierarchy)
            {
                awoken = true;
                RunMessage(AwakeMessage);
            }
        }

        // Calls a message if the class (or a base class) declares it, whatever its access.
        internal void RunMessage(int message)
        {
            MethodInfo method = MessagesOf(GetType())[message];
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // The most-derived parameterless declaration of each message, cached per type.
        private static MethodInfo[] MessagesOf(Type type)
        {
            MethodInfo[] found;
            if (messageCache.TryGetValue(type, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            found = new MethodInfo[messageNames.Length];
            for (int i = 0; i < messageNames.Length; i++)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                {
                    found[i] = t.GetMethod(messageNames[i], flags, null, Type.EmptyTypes, null);
                }
            }
            messageCache[type] = found;
            return found;
        }
    }

    // A running routine; Host.Frame resumes it once per frame when its wait is over.
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private Coroutine waitFor;
        private int yieldFrame;
        internal bool finished;
        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // A yielded Coroutine waits until it has finished; anything else waits for the next frame.
        internal bool Ready
        {
            get { return (waitFor == null || waitFor.finished) && Time.frameCount > yieldFrame; }
        }

        internal void Step()
        {
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch
            {
                stopped = true;
                throw;
            }
            if (!more)
            {
                finished = true;
                return;
            }
            // Any yielded value other than a Coroutine only waits one frame here, whereas Unity
            // treats yield instructions such as WaitForSeconds by their meaning.
            waitFor = routine.Current as Coroutine;
            yieldFrame = Time.frameCount;
        }
    }
}
