/*
 * A MonoBehaviour whose Start and Update methods both have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hud_CoreItemCard : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
