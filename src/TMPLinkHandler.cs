/*
 * Opens a web page when the player clicks a link in this TextMeshPro UI text. Awake caches the
 * text component and the camera used to map screen points onto the canvas. OnPointerClick finds
 * which link, if any, lies under the mouse and opens the address paired with that link's ID
 * through Application.OpenURL. An ID with no case does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TMPLinkHandler : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI textMeshPro;
    private Canvas canvas;
    private Camera cam;

    /// <summary>
    /// Needs a TextMeshProUGUI on this object and a Canvas on it or a parent, since both are
    /// dereferenced without checks.
    /// </summary>
    private void Awake()
    {
        textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        canvas = gameObject.GetComponentInParent<Canvas>();

        // Screen-space overlay canvases are drawn without a camera, and TMP_TextUtilities takes
        // null for that case; other render modes need the canvas's world camera.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            cam = null;
        }
        else
        {
            cam = canvas.worldCamera;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        // Returns -1 when no link is under the point, otherwise an index into textInfo.linkInfo.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro, Input.mousePosition, cam);        

        if (linkIndex != -1)
        { // was a link clicked?
            TMP_LinkInfo linkInfo = textMeshPro.textInfo.linkInfo[linkIndex];

            // Matches the ID value set in the text's link tags; id_7 and id_8 open the same page.
            switch (linkInfo.GetLinkID())
            {
                case "id_1":
                    {
                        Application.OpenURL("http://game-icons.net");
                        break;
                    }
                case "id_2":
                    {
                        Application.OpenURL("http://code-credit.example");
                        break;
                    }
                case "id_3":
                    {
                        Application.OpenURL("https://opengameart.org/content/animated-spinning-gems");
                        break;
                    }
                case "id_4":
                    {
                        Application.OpenURL("https://videohive.net/user/sample-artist");
                        break;
                    }
                case "id_5":
                    {
                        Application.OpenURL("https://www.gameart2d.com");
                        break;
                    }
                case "id_6":
                    {
                        Application.OpenURL("https://soundcloud.com/sample-composer");
                        break;
                    }
                case "id_7":
                    {
                        Application.OpenURL("http://opengameart.org");
                        break;
                    }
                case "id_8":
                    {
                        Application.OpenURL("http://opengameart.org");
                        break;
                    }
                case "id_9":
                    {
                        Application.OpenURL("http://sound-credit.example");
                        break;
                    }
                case "id_10":
                    {
                        Application.OpenURL("https://opengameart.org/content/the-groove");
                        break;
                    }
                case "id_11":
                    {
                        Application.OpenURL("https://opengameart.org/content/512-sound-effects-8-bit-style");
                        break;
                    }
                case "id_12":
                    {
                        Application.OpenURL("https://fonts.google.com/specimen/Press+Start+2P");
                        break;
                    }
            }
        }
    }
}
