/*
 * Gathers every Minigame_DAPR_SceneObject below this object at Awake, and Begin has each one place
 * its target, so Begin relies on Awake having run.
 */
using UnityEngine;

public class Minigame_DAPR_Scene : MonoBehaviour
{
    private Minigame_DAPR_SceneObject[] sceneObjects;

    public void Awake()
    {
        sceneObjects = gameObject.GetComponentsInChildren<Minigame_DAPR_SceneObject>();
    }

    public void Begin()
    {
        foreach (Minigame_DAPR_SceneObject sceneObject in sceneObjects)
        {
            sceneObject.Place();
        }
    }
}
