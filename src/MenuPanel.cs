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
    /// Uses scaled deltaTime, so a fade stalls while timeScale is 0. A panel without a CanvasGroup
    /// is neither shown nor hidden.
    /// </summary>
    protected IEnumerator FadePanel(bool fadeOut, float speed, GameObject panel)
    {
        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();

        if (canvasGroup)
        {
            if (fadeOut)
            {
                canvasGroup.alpha = 1.0f;
                while (canvasGroup.alpha > 0.0f)
                {
                    canvasGroup.alpha -= Time.deltaTime * speed;
                    yield return null;
                }

                panel.SetActive(false);
                canvasGroup.alpha = 0.0f;
            }
            else
            {
                canvasGroup.alpha = 0.0f;
                panel.SetActive(true);
                while (canvasGroup.alpha < 1.0f)
                {
                    canvasGroup.alpha += Time.deltaTime * speed;
                    yield return null;
                }
                canvasGroup.alpha = 1.0f;
            }
        }

        yield return null;
    }
}
