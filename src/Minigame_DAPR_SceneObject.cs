/*
 * A marker object whose Place call copies its own world position and rotation onto the referenced
 * thisGameObject.
 */
using UnityEngine;

public class Minigame_DAPR_SceneObject : MonoBehaviour
{
    public GameObject thisGameObject;

    public void Place()
    {
        thisGameObject.transform.position = transform.position;
        thisGameObject.transform.rotation = transform.rotation;
    }
}
