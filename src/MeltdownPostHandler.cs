/*
 * Forwards a game-over request to the assigned title panel, and does nothing when no panel is set.
 */
using UnityEngine;

public class MeltdownPostHandler : MonoBehaviour {
    public TitlePanel titlePanel;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void ShowGameover()
    {
        if(titlePanel)
        {
            titlePanel.ShowGameover();
        }
    }
}
