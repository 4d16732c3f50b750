// Stands in for Lean Touch (namespace Lean): its swipe event. No touch input is read; the Player's
// `swipe DIR` command raises the event through SimulateSwipe (stand-in only).
using System;
using UnityEngine;

namespace Lean
{
    public class LeanFinger
    {
        public Vector2 SwipeDelta { get; internal set; }
    }

    public class LeanTouch : MonoBehaviour
    {
        public static event Action<LeanFinger> OnFingerSwipe;

        // Stand-in only: a finger swipe of the given screen delta (e.g. (-100, 0) is a swipe left).
        public static void SimulateSwipe(Vector2 delta)
        {
            OnFingerSwipe?.Invoke(new LeanFinger { SwipeDelta = delta });
        }
    }
}
