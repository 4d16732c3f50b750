using UnityEngine;

/// <summary>
/// Base of the UI motions: the state a motion is in, read by the panels that wait for their
/// children to open or close.
/// </summary>
public class EMBaseMotion : MonoBehaviour
{
    public enum MotionState { Open, Closed }

    public MotionState motionState = MotionState.Closed;
}
