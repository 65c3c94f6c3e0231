/*
 * Checks the title screen and lives: the sign-in status and blinking start, a life spent per game,
 * refusal when none remain, and restore dates. Clearing _isInitialised makes CommonData reload
 * what it saved.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void TheTitleComesUpSignedOutWithStatusBestChargeSlidesAndABlinkingStart()
        {
            // Over 60 frames the start button's alpha takes just two values, the two phases of its
            // blink.
            var alphas = Enumerable.Range(0, 60).Select(i =>
            {
                Engine.Step();
                return Find<CanvasGroup>("UI/TitlePanel/StartButton").alpha;
            }).Distinct().ToList();
            var screen = Do("show");

            Assert.Contains("Social: Login Failed", Log);
            Assert.False(Host.Find("UI/LoadingPanel").activeSelf);
            Assert.Equal(2, alphas.Count);
            Assert.Contains("Status/Text: Ready", screen);
            Assert.Contains("Battery: battery_4", screen);
            Assert.Contains("Best/Text: Personal Best |  | 0", screen);
            Assert.Contains("Charge/Text: Start Charge |  | 0%", screen);
            Assert.Contains("Slides/Slide1", screen);
        }

        [Fact]
        public void StartingUsesALifeAndWithNoneLeftTheStartIsRefusedAcrossRestarts()
        {
            StartStage();
            Assert.Equal(3, CommonData.LivesAvailable());
            // Starting left three lives, and these three uses spend the rest.
            for (var i = 0; i < 3; i++) CommonData.UseLife();

            Engine.LoadScene("menu");
            Engine.Run(1f);
            Assert.False(Host.Find("UI/TitlePanel/StartButton").activeSelf);
            Assert.Contains("refused", Do("click UI/TitlePanel/StartButton"));
            Assert.Contains("Ready In: | 09:5", Do("show"));

            // The reload after the reset still finds none, so the spent lives were saved.
            ResetStatic(typeof(CommonData), "_isInitialised");
            Assert.Equal(0, CommonData.LivesAvailable());
        }

        [Fact]
        public void ALifeThatCameBackIsUsedNextAndTheCountdownRunsToTheSoonestSavedDate()
        {
            for (var i = 0; i < 4; i++) CommonData.UseLife();
            var dates = (DateTime[])typeof(CommonData).GetField("_lifeRestoreDates", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // A restore date in the past gives that life back, and dates[1] becomes the soonest
            // future one.
            dates[3] = DateTime.Now.AddMinutes(-1);
            var soonest = DateTime.Now.AddMinutes(5);
            // The (int) cast keeps the low 32 bits of the binary form. When they read as
            // non-negative, adding 2^31 ticks (about 3.6 minutes) sets the top one of them.
            if ((int)soonest.ToBinary() >= 0) soonest = soonest.AddTicks(1L << 31);
            dates[1] = soonest;
            CommonData.Save();

            ResetStatic(typeof(CommonData), "_isInitialised");
            Engine.LoadScene("menu");
            Engine.Run(1f);
            var screen = Do("show");
            Assert.Contains("Battery: battery_1", screen);
            Assert.Contains("Status/Text: Ready", screen);

            StartStage();
            Assert.Equal(0, CommonData.LivesAvailable());
            ResetStatic(typeof(CommonData), "_isInitialised");
            // With the returned life used, the countdown ends at the soonest saved date, to within
            // a second.
            Assert.Equal(soonest, DateTime.Now + CommonData.TimeUntilGameplay(), TimeSpan.FromSeconds(1));
        }
    }
}
