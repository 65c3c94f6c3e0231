/*
 * Runs the title screen panel. Initialise branches on CommonData.IsMeltdown: after a game over it
 * reports the score, hides the hiddenUI groups and plays the game-over animation; otherwise it
 * shows the UI and hides the game-over panel. ShowGameover loads the leaderboard, fills in the
 * score and clears IsMeltdown. Each frame Update blinks the start button while play is allowed and
 * copies the remaining unlimited time into the inventory. CloseGameoverPanel fades the hidden UI
 * back in and clears _postGameover, which lets the start button appear again.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;
using System.Collections.Generic;

public class TitlePanel : MenuPanel
{
    public CanvasGroup[] hiddenUI;
    public GameObject gameoverPanel;
    public Animator gameoverAnimation;

    private UserInventory _inventory;
    private GameObject _titleBack;
    private CanvasGroup _startGroup;
    /// <summary>
    /// Time left until the start button's alpha is toggled again.
    /// </summary>
    private float _startFlashDuration;
    /// <summary>
    /// While true, the start button stays hidden even when lives are available.
    /// </summary>
    private bool _postGameover;
    private GameObject _loginPanel;
    /// <summary>
    /// The last remaining unlimited time seen, in whole seconds; it is used to notice when that
    /// time changes.
    /// </summary>
    private int _unlimitedPeriod;
    /// <summary>
    /// Set to true by the ReportScore callback, or at once when no user is signed in.
    /// </summary>
    private bool _scoreReported;

    public override void Initialise()
    {
        _titleBack = GameObject.Find("TitleBack");
        // Both object paths must exist in the scene, or this lookup throws.
        _startGroup = GameObject.Find("UI/TitlePanel").transform.Find("StartButton").GetComponent<CanvasGroup>();

        if (CommonData.IsMeltdown)
        {
            _postGameover = true;
            if (Social.localUser.authenticated)
            {
                _scoreReported = false;
                Social.ReportScore(CommonData.GameoverScore, LeaderboardManager.SocialLeaderboardId, (bool loaded) =>
                {
                    if (loaded)
                    {
                        Debug.Log("Score added!");
                    }
                    _scoreReported = true;
                });

                float timeout = 5f;
                while (!_scoreReported && timeout > 0f)
                {
                    timeout -= Time.unscaledDeltaTime;
                }
            }
            else
            {
                // Players who are not signed in skip reporting, so the report is marked as
                // finished straight away.
                _scoreReported = true;
            }
            foreach (CanvasGroup uiElement in hiddenUI)
            {
                uiElement.gameObject.SetActive(false);
            }
            // The animation is only activated and started while it is inactive, so a second
            // Initialise does not restart it.
            if (gameoverAnimation && !gameoverAnimation.gameObject.activeInHierarchy)
            {
                gameoverAnimation.gameObject.SetActive(true);
                gameoverAnimation.Play("main");
            }
        }
        else
        {
            if (gameoverAnimation && gameoverAnimation.gameObject.activeInHierarchy)
            {
                gameoverAnimation.gameObject.SetActive(false);
            }
            foreach (CanvasGroup uiElement in hiddenUI)
            {
                uiElement.gameObject.SetActive(true);
            }
            gameoverPanel.SetActive(false);
        }
    }

    public void ShowGameover()
    {
        if (CommonData.IsMeltdown)
        {
            var leaderboard = gameoverPanel.GetComponentInChildren<LeaderboardManager>(true);
            if (leaderboard)
            {
                StartCoroutine(leaderboard.Load());
            }

            gameoverPanel.SetActive(true);
            var scoreText = gameoverPanel.transform.Find("ScoreText").GetComponent<TextMeshProUGUI>();
            // Fills the "[score]" placeholder in the label's existing text.
            scoreText.text = scoreText.text.Replace("[score]", CommonData.GameoverScore.ToString());
            // With the flag cleared, later ShowGameover calls do nothing and the next Initialise
            // takes the normal branch.
            CommonData.IsMeltdown = false;
        }
    }

    void Start()
    {
        _inventory = FindObjectOfType<UserInventory>();
    }

    private void OnEnable()
    {
        if (_titleBack)
        {
            foreach (Transform child in _titleBack.transform)
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    private void OnDisable()
    {
        if (_titleBack)
        {
            foreach (Transform child in _titleBack.transform)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (CommonData.LivesAvailable() > 0
            || CommonData.UnlimitedMode)
        {
            if (!_postGameover)
            {
                _startGroup.gameObject.SetActive(true);

                if (_startFlashDuration <= 0f)
                {
                    // Toggles between fully visible and hidden: visible for 0.5 s, then hidden for
                    // 0.3 s, then visible again.
                    _startGroup.alpha = _startGroup.alpha == 1f ? 0 : 1;
                    _startFlashDuration = _startGroup.alpha == 1f ? 0.5f : 0.3f;
                }
                _startFlashDuration -= Time.deltaTime;

                // This also runs while a previously seen period is still nonzero, so the stock
                // keeps being synced after unlimited mode switches off.
                if (CommonData.UnlimitedMode || _unlimitedPeriod > 0)
                {
                    // The change is detected in seconds but the stock is stored in minutes, so
                    // going from 125 s to 124 s writes 2 both times.
                    if (_unlimitedPeriod != (int)CommonData.UnlimitedTime.TotalSeconds)
                    {
                        _inventory.SetStockLevel(ItemId.unlimited_time_period, (int)CommonData.UnlimitedTime.TotalMinutes);
                    }
                    _unlimitedPeriod = (int)CommonData.UnlimitedTime.TotalSeconds;
                }
            }
            else
            {
                _startGroup.gameObject.SetActive(false);
            }
        }
        else
        {
            _startGroup.gameObject.SetActive(false);
        }
    }

    public void CloseGameoverPanel()
    {
        foreach (CanvasGroup uiElement in hiddenUI)
        {
            // Each element gets its own 0.2 s fade coroutine running on this panel.
            StartCoroutine(FadeInImage(uiElement));
        }
        gameoverPanel.SetActive(false);
        _postGameover = false;
    }

    /// <summary>
    /// Fade in the item over time
    /// </summary>
    /// <param name="uiElement"></param>
    /// <returns></returns>
    public IEnumerator FadeInImage(CanvasGroup uiElement)
    {
        var duration = 0.2f;
        var startDuration = duration;
        uiElement.gameObject.SetActive(true);
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            // The interpolation factor falls from 1 to 0, so alpha rises from 0 to 1; after 0.05 s
            // of 0.2 s, t = 0.75 and alpha = 0.25.
            uiElement.alpha = Mathf.Lerp(1f, 0f, duration / startDuration);
            yield return null;
        }
        // Forces the final value so the element ends fully opaque however the last frame's timing
        // fell.
        uiElement.alpha = 1f;
    }
}
