/*
 * Starts the menu scene: signs in and loads the player's data through SocialManager, opens the
 * panel a stage asked for (the title when none), and starts the stage from the title.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public UserStats stats;
    public UserShop shop;
    public UserAchievements achievements;
    public UserInventory inventory;
    public GameObject loadingPanel;
    public MenuPanel[] panels;
    public TransitionStartScene startScene;

    void Start()
    {
        StartCoroutine(new SocialManager().Setup(stats, shop, achievements, inventory, loadingPanel));
        OpenPanel(string.IsNullOrEmpty(CommonData.TransitionMenuName) ? "title" : CommonData.TransitionMenuName);
        CommonData.TransitionMenuName = null;
    }

    /// <summary>
    /// Opens the panel named "{name}Panel" ("shop" opens ShopPanel) and hides the others.
    /// </summary>
    public void OpenPanel(string panelName)
    {
        MenuPanel opened = null;
        foreach (var panel in panels)
        {
            if (string.Equals(panel.name, panelName + "Panel", System.StringComparison.OrdinalIgnoreCase))
            {
                opened = panel;
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }
        opened.gameObject.SetActive(true);
        opened.Initialise();
    }

    public void StartGame()
    {
        startScene.LoadScene("stage");
    }
}
