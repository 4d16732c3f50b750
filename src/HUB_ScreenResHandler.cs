/*
 * A MonoBehaviour whose only member, Awake, has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUB_ScreenResHandler : MonoBehaviour
{
    void Awake()
    {   
    }

    
}
