/*
 * On each enable, sets the assigned object's active state to match turnOn; does nothing when no
 * object is assigned.
 */
using UnityEngine;

public class turnOnOffObject : MonoBehaviour
{
    public GameObject objectToTurnOnOff;
    public bool turnOn = false;

    void OnEnable()
    {
        if (objectToTurnOnOff != null)
        {
            if (turnOn == true)
                objectToTurnOnOff.SetActive(true);
            else
                objectToTurnOnOff.SetActive(false);
        }
    }
}
