/*
 * Each frame it picks a battery sprite from the lives count and writes a status line. In unlimited
 * mode the line shows either the unlock notice or the remaining unlimited time. Otherwise it shows
 * "Ready", or a minutes:seconds countdown until play is available again.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TitleDisplayStatus : MonoBehaviour
{
    private System.TimeSpan _timeRemaining;

    public TextMeshProUGUI statusText;
    public Image statusImage;
    public Sprite[] batteryImages;
    public Button startButton;

    void Start()
    {
        _timeRemaining = CommonData.TimeUntilGameplay();
    }

    private void Update()
    {
        // Unlimited mode always uses the last, fullest sprite; otherwise the lives count is the
        // index, so 2 lives selects batteryImages[2].
        var spriteStep = CommonData.UnlimitedMode ? batteryImages.Length - 1 : CommonData.LivesAvailable();
        // The clamp keeps a lives count larger than the sprite array on the last sprite, and a
        // negative count on the first.
        spriteStep = Mathf.Clamp(spriteStep, 0, batteryImages.Length - 1);
        statusImage.sprite = batteryImages[spriteStep];


        _timeRemaining = CommonData.TimeUntilGameplay();
        if (CommonData.UnlimitedMode)
        {
            if (CommonData.UnlimitedTimeUnlock)
            {
                statusText.text = string.Format("<color=yellow><size=6>Unlimited Play Unlock Active");
            }
            else
            {
                var period = CommonData.UnlimitedTime;
                statusText.text = string.Format("<color=green><size=6>Unlimited for:\n<color=yellow><size=10>{0:0}:{1:00}:{2:00}", period.Hours, period.Minutes, period.Seconds);
            }
        }
        else
        {
            if (_timeRemaining == System.TimeSpan.Zero)
            {
                statusText.text = "Ready";
            }
            else
            {
                // TotalMinutes keeps the hours inside the minutes, so 1 h 5 min 30 s shows as
                // 65:30.
                statusText.text = string.Format("<color=green><size=8>Ready In:\n<color=yellow><size=12>{0:00}:{1:00}", (int)_timeRemaining.TotalMinutes, _timeRemaining.Seconds);
            }
        }
    }
}
