/*
 * Drives a rewarded-video button. It keeps one randomly chosen gift item ready and can show a
 * confirm panel describing it. It then plays the Unity Ads rewarded placement and, when the video
 * finishes, gifts the item through the shop, refreshes the shop UI and picks the next gift. Each
 * frame it flashes the prompt text and enables or greys out the button, depending on whether the
 * charge or time limits still apply. Panels fade through a CanvasGroup coroutine, and a separate
 * coroutine can pause the game and block input while an ad plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Advertisements;
using UnityEngine.UI;
using TMPro;
using System;


public class AdHandler : MonoBehaviour
{
    public UserShop userShop;
    public UserInventory userInventory;
    public GiftItemDefinition[] rewardDefinitions;

    public ShopPanel shopUI;

    public Image blockingImage;

    public GameObject confirmPanel;
    public GameObject resultPanel;

    //LED
    public LedBoard ledBoard;


    /// <summary>
    /// options is a bit set of AdvertisementOptions. ShowConfirm opens the confirm panel; without
    /// it, the ad plays at once. ShowResult is only stored for the callback.
    /// </summary>
    public void ShowRewardedVideo(int options)
    {
        // Returning here also keeps the code from reading _currentReward, which Start leaves null
        // when the list is empty.
        if (rewardDefinitions.Length == 0)
        {
            Debug.LogWarning("No rewards defined for ad-reward system");
            return;
        }

        AdvertisementOptions adOptions = (AdvertisementOptions)options;
        _showConfirm = (adOptions & AdvertisementOptions.ShowConfirm) != 0;
        _showResult = (adOptions & AdvertisementOptions.ShowResult) != 0;

        if (_showConfirm)
        {
            confirmPanel.transform.Find("Panel/Frame/ItemImage").GetComponent<Image>().sprite = _currentReward.giftImage;

            var text = confirmPanel.transform.Find("Panel/Text").GetComponent<TextMeshProUGUI>();
            if (text)
            {
                text.text = string.Format("Watch the advertisement {0}", _currentReward.format);
            }

            var watchButton = confirmPanel.transform.Find("Panel/WatchButton").GetComponent<Button>();
            watchButton.onClick.RemoveAllListeners();
            // The button re-enters with options 2, so whether it plays the ad or reopens the panel
            // depends on which flags 2 holds.
            watchButton.onClick.AddListener(delegate () {
                ShowRewardedVideo(2);

            });

            // false means fade in: the panel is activated and its alpha rises from 0 to 1 at 5 per
            // second, about 0.2 s.
            StartCoroutine(FadePanel(false, 5.0f, confirmPanel));
        }
        else
        {
            if (confirmPanel != null)
            {
                // The confirm panel fades out before the ad starts.
                StartCoroutine(FadePanel(true, 5.0f, confirmPanel));
            }

            var showOptions = new ShowOptions()
            {
                resultCallback = HandleAdCallback
            };
            Advertisement.Show("rewardedVideo", showOptions);
        }
      

    }


    bool _showConfirm;
    bool _showResult;

    /// <summary>
    /// Only a finished video grants anything; skipped and failed ones keep the same pending reward
    /// for the next try.
    /// </summary>
    void HandleAdCallback(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            Debug.Log("Video completed");

            if (userShop.GiftItem(_currentReward))
            {
                Debug.Log("Item/s gifted");
            }

            if (shopUI != null)
            {
                shopUI.UpdateEquipmentUI();
                shopUI.UpdateSavedUI();
            }

            // With ShowResult set, this only writes a log line.
            if (_showResult)
            {
                Debug.Log("Display result panel");
            }

            //List Board
            if (ledBoard)
            {
                ledBoard.SetText("Thank you for watching! Please enjoy your reward item :)");
            }

            //次のアイテムを用意
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            // The line above reseeds Unity's shared generator from the current millisecond (0 to
            // 999), which also changes the sequence for other UnityEngine.Random users. The
            // integer Range excludes its upper bound, so the index is always valid.
            int rand = UnityEngine.Random.Range(0, rewardDefinitions.Length);
            _currentReward = rewardDefinitions[rand];
        }

        if (result == ShowResult.Skipped)
        {
            Debug.Log("Video skipped");
        }

        if (result == ShowResult.Failed)
        {
            Debug.Log("Video failed");
        }
    }


    /// <summary>
    /// Makes the blocking image opaque and hit-testable and freezes scaled time, then polls each
    /// frame until the ad closes before undoing both. yield return null keeps running while
    /// timeScale is 0.
    /// </summary>
    IEnumerator WaitForAd()
    {
        if (blockingImage != null)
        {
            blockingImage.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
            blockingImage.raycastTarget = true;
        }

        Time.timeScale = 0f;

        //wait for one frame (the ad click timescale bug
        yield return null;

        while (Advertisement.isShowing)
        {
            yield return null;
        }

        if (blockingImage != null)
        {
            blockingImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            blockingImage.raycastTarget = false;
        }

        Time.timeScale = 1f;
    }


    public void CloseAdConfirm()
    {
        StartCoroutine(FadePanel(true, 5.0f, confirmPanel));
    }



    GiftItemDefinition _currentReward;

    void Start()
    {
        if (rewardDefinitions.Length > 0)
        {
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            int rand = UnityEngine.Random.Range(0, rewardDefinitions.Length);
            _currentReward = rewardDefinitions[rand];
        }

        // Passing true also searches inactive objects, which matters because Update hides these.
        // Image and OffImage must be direct children, or Find returns null and this line throws.
        _adText = GetComponentInChildren<TextMeshProUGUI>(true);
        _adImage = transform.Find("Image").GetComponentInChildren<Image>(true);
        _watchButton = GetComponent<Button>();
        _adOffImage = transform.Find("OffImage").GetComponentInChildren<Image>(true);
    }


    public bool TimeCheck;
    public bool ChargeCheck;
    Button _watchButton;
    TextMeshProUGUI _adText;
    Image _adImage;
    Image _adOffImage;
    float _flashDuration;


    /// <summary>
    /// Each active mode flashes the prompt by toggling the text every 0.8 s of scaled time. When
    /// its limit no longer applies, it hides the prompt, shows the off image and disables the
    /// button.
    /// </summary>
    void Update()
    {
        if (ChargeCheck)
        {
            // A null stock level makes the lifted < comparison false, so the button turns off as
            // if charge were full. The eligible state is only applied on the 0.8 s tick.
            if (!CommonData.UnlimitedChargeUnlock && userInventory.GetStockLevel(ItemId.start_charge) < 100)
            {
                _flashDuration += Time.deltaTime;
                if (_flashDuration > 0.8f)
                {
                    _adText.gameObject.SetActive(!_adText.isActiveAndEnabled);
                    _adImage.gameObject.SetActive(true);
                    _adOffImage.gameObject.SetActive(false);
                    _watchButton.interactable = true;
                    _flashDuration = 0.0f;
                }
            }
            else
            {
                _adText.gameObject.SetActive(false);
                _adImage.gameObject.SetActive(false);
                _adOffImage.gameObject.SetActive(true);
                _watchButton.interactable = false;
            }
        }

        if (TimeCheck)
        {
            // Shares _flashDuration with the charge block, so with both flags set the timer gains
            // two deltas per frame.
            if (!CommonData.UnlimitedTimeUnlock && !CommonData.UnlimitedMode)
            {
                _flashDuration += Time.deltaTime;
                if (_flashDuration > 0.8f)
                {
                    _adText.gameObject.SetActive(!_adText.isActiveAndEnabled);
                    _adImage.gameObject.SetActive(true);
                    _adOffImage.gameObject.SetActive(false);
                    _watchButton.interactable = true;
                    _flashDuration = 0.0f;

                }
            }
            else
            {
                _adText.gameObject.SetActive(false);
                _adImage.gameObject.SetActive(false);
                _adOffImage.gameObject.SetActive(true);
                _watchButton.interactable = false;
            }
        }


        // With neither check set, the button and images are left as they are and only the text
        // flashes.
        if (!ChargeCheck && !TimeCheck)
        {
            _flashDuration += Time.deltaTime;
            if (_flashDuration > 0.8f)
            {
                _adText.gameObject.SetActive(!_adText.isActiveAndEnabled);
                _flashDuration = 0.0f;
            }
        }

    }

    /// <summary>
    /// Uses scaled deltaTime, so a fade stalls while timeScale is 0. A panel without a CanvasGroup
    /// is neither shown nor hidden.
    /// </summary>
    internal static IEnumerator FadePanel(bool fadeOut, float speed, GameObject panel)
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
                // Alpha is set to exactly 0 because the loop can overshoot below zero.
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
                // Alpha is set to exactly 1 because the last step can overshoot above one.
                canvasGroup.alpha = 1.0f;
            }

        }

        yield return null;
    }

}
