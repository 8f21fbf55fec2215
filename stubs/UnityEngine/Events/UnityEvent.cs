// Stand-in for Unity's events: a list of listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        /// <summary>
        /// Unity's UnityEvent has no such count; its GetPersistentEventCount leaves out listeners
        /// added by AddListener.
        /// </summary>
        public int ListenerCount => _listeners.Count;

        public void Invoke()
        {
            foreach(UnityAction listener in _listeners.ToArray()) listener();
        }
    }
}
