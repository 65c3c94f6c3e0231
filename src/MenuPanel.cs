/*
 * Base of the menu scene's panels: each one builds its content in Initialise when it is opened,
 * and its sub-panels fade in and out through their CanvasGroup.
 */
using System.Collections;
using UnityEngine;

public abstract class MenuPanel : MonoBehaviour
{
    public abstract void Initialise();

    /// <summary>
    /// Fades a sub-panel in or out as the ad confirm panel fades.
    /// </summary>
    protected IEnumerator FadePanel(bool fadeOut, float speed, GameObject panel)
    {
        return AdHandler.FadePanel(fadeOut, speed, panel);
    }
}
