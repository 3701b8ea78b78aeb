// Stand-in for the Unity engine's UnityEngine.Events: UnityAction and UnityEvent (the engine is not on this machine).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // The listeners, in the order they were added; those set up by the host stand for the persistent ones.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) => listeners.Add(d);

        protected void Remove(Delegate d)
        {
            var i = listeners.FindIndex(l => l.Equals(d));
            if (i >= 0) listeners.RemoveAt(i);
        }

        protected Delegate[] Listeners => listeners.ToArray();

        /// <summary>
        /// This clears every listener, including those the host set up to stand for persistent
        /// ones. Unity's RemoveAllListeners leaves persistent listeners in place.
        /// </summary>
        public void RemoveAllListeners() => listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            foreach (UnityAction l in Listeners) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in Listeners) l(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> l in Listeners) l(arg0, arg1);
        }
    }
}
