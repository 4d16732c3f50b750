using System;
using System.Collections.Generic;

/// <summary>
/// Runs actions queued from other threads (process exit events, for example) on the main thread,
/// in the order queued, at its next Update.
/// </summary>
public class UnityMainThreadDispatcher : EMSingleton<UnityMainThreadDispatcher>
{
    static readonly Queue<Action> actions = new Queue<Action>();

    /// <summary>
    /// Keeps the dispatcher alive across scene loads, so queued actions are never lost.
    /// </summary>
    public void CreateInstance()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Enqueue(Action action)
    {
        lock (actions)
        {
            actions.Enqueue(action);
        }
    }

    void Update()
    {
        while (true)
        {
            Action action;
            lock (actions)
            {
                if (actions.Count == 0)
                {
                    return;
                }
                action = actions.Dequeue();
            }
            action();
        }
    }
}
