/*
 * Pulses one UI image's alpha between 0 and 1 by 0.02 per fixed step, so each fade in or out takes
 * 50 steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginLightAnima : MonoBehaviour
{
    public Image iLight;

    private float lightAlpha = 0;
    private int aUp = 1;               //值为0是向下，值为1是向上
    private const float LIGHT_SPEED = 0.02f;

    private void FixedUpdate()
    {
        if (aUp == 1)
        {
            lightAlpha += LIGHT_SPEED;
            if (lightAlpha >= 1)
            {
                aUp = 0;
                lightAlpha = 1;
            }
        }
        else if (aUp == 0)
        {
            lightAlpha -= LIGHT_SPEED;
            if (lightAlpha <= 0)
            {
                aUp = 1;
                lightAlpha = 0;
            }
        }

        // Only alpha changes; the image's current RGB is read back and kept.
        iLight.color = new Color(iLight.color.r, iLight.color.g, iLight.color.b, lightAlpha);
    }
}
