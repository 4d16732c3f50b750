// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0>.
// Persistent calls (the ones a scene sets up) run before runtime listeners, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Each holds Delegates; Invoke runs a snapshot, so listeners added meanwhile wait for the next call.
        protected List<Delegate> m_PersistentCalls = new List<Delegate>();
        protected List<Delegate> m_Calls = new List<Delegate>();

        protected Delegate[] Snapshot()
        {
            var all = new Delegate[m_PersistentCalls.Count + m_Calls.Count];
            m_PersistentCalls.CopyTo(all, 0);
            m_Calls.CopyTo(all, m_PersistentCalls.Count);
            return all;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        // What a scene's Inspector entry would add (used by the Player's scene set-up).
        public void AddPersistentListener(UnityAction call) { m_PersistentCalls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void AddPersistentListener(UnityAction<T0> call) { m_PersistentCalls.Add(call); }
        // A scene entry that ignores the argument (a method with no parameter or a fixed one).
        public void AddPersistentListener(UnityAction call) { m_PersistentCalls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot())
            {
                if (call is UnityAction<T0> withArg) withArg(arg0);
                else ((UnityAction)call)();
            }
        }
    }
}
