/*
 * Signs the player in once per run and initialises the player data objects behind a loading panel.
 * The first call activates Play Games and authenticates. Its callback initialises each passed
 * object and the shared data whether sign-in succeeded or not, and the coroutine polls until the
 * static flag is set and the shop and achievements report ready. Later calls skip sign-in and
 * initialise the objects directly.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManager
{
    /// <summary>
    /// Static, so it holds across instances. It marks that sign-in was attempted, not that it
    /// succeeded.
    /// </summary>
    public static bool Initialized = false;
    public static int LeaderboardScore = 0;

    public IEnumerator Setup(UserStats stats, UserShop shop, UserAchievements achievements, UserInventory inventory, GameObject loadingPanel)
    {
        if(!Initialized)
        {
            if(loadingPanel)
            {
                loadingPanel.GetComponentInChildren<TextMeshProUGUI>().text = "Logging in...";
                loadingPanel.SetActive(true);
            }
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate((bool success) =>
                {
                if(success)
                {
                    Debug.Log("Social: Logged in successfully");
                }
                else
                {
                    Debug.Log("Social: Login Failed");
                }
                if(stats)
                {
                    stats.Initialise();
                }
                if(shop)
                {
                    shop.Initialise();
                }
                if(inventory)
                {
                    inventory.Initialise();
                }
                if(achievements)
                {
                    achievements.Initialise();
                }
                CommonData.Initialise();
                Initialized = true;         
            });
            // Also waiting on the shop and achievements makes sure their own initialisation, which
            // may finish after the callback, is done before the panel hides.
            while(!Initialized || (!shop.IsInitialised || !achievements.IsInitialised))
            {
                yield return new WaitForSeconds(0.1f);
            }
            if(loadingPanel)
            {
                loadingPanel.SetActive(false);
            }
        }
        else
        {
            if(stats)
            {
                stats.Initialise();
            }
            if(shop)
            {
                shop.Initialise();
            }
            if(inventory)
            {
                inventory.Initialise();
            }
            if(achievements)
            {
                achievements.Initialise();
            }
            if(loadingPanel)
            {
                loadingPanel.SetActive(false);
            }
            CommonData.Initialise();
        }
    }
}
