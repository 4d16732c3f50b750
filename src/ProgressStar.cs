/*
 * Switches a star between an on image and an off image found among its child Images, with an
 * optional particle effect that follows the on state. TryInit caches the images and the effect
 * lazily. SetStarOn and SetOnMultiWay call it first, so they work even before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressStar : MonoBehaviour
{
    private Image[]      starOnOff;
    public  bool         hasStars       = true;
    private GameObject   particleEffect;

    void Awake()
    {
        TryInit();
    }

    private void TryInit()
    {
        // Images come in hierarchy order, inactive ones included; the first starts shown and the
        // next two hidden.
        if (starOnOff == null)
        {
            starOnOff = gameObject.GetComponentsInChildren<Image>(true);
            if (starOnOff.Length >= 1)
            {
                starOnOff[0].enabled = true;
            }
            if (starOnOff.Length >= 2)
            {
                starOnOff[1].enabled = false;
            }
            if (starOnOff.Length >= 3)
            {
                starOnOff[2].enabled = false;
            }
        }

        // Looked up only when hasStars is set. UIParticleScaler is tried before ParticleScaler,
        // and the effect starts hidden. If neither is found, an error is logged and the lookup
        // runs again on the next TryInit.
        if (particleEffect == null && hasStars)
        {
            UIParticleScaler scaler = gameObject.GetComponentInChildren<UIParticleScaler>(true);
            if (scaler == null)
            {
                {
                    ParticleScaler particleScaler = gameObject.GetComponentInChildren<ParticleScaler>(true);
                    if (particleScaler == null)
                    {
                        Debug.LogError("Missing particle effect on the stars - could not find UIParticleScaler or ParticleScaler");
                    }
                    else
                    {
                        particleEffect = particleScaler.gameObject;
                        particleEffect.SetActive(false);
                    }
                }
            }
            else
            {
                particleEffect = scaler.gameObject;
                particleEffect.SetActive(false);
            }
        }
    }

    public void SetStarOn(bool bOn)
    {
		TryInit();
        // Image 0 is the on state and image 1 the off state, and they are always opposite.
        starOnOff[0].enabled    = bOn;
        starOnOff[1].enabled    = !bOn;

        if (particleEffect != null)
        {
            particleEffect.SetActive(bOn);
        }
    }

    public void SetColor(Color color)
    {
        // Tints only the off image. It reads the cache without calling TryInit, so Awake must have
        // run first.
        starOnOff[1].color    = color;
    }

    public void SetOnMultiWay(int nIndex)
    {
        TryInit();

        // Shows only the image at nIndex; an index outside the array hides them all.
        for (int i = 0; i < starOnOff.Length; ++i)
        {
            if (i == nIndex)
            {
                starOnOff[i].enabled = true;
            }
            else
            {
                starOnOff[i].enabled = false;
            }
        }

    }
}
