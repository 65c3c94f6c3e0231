using System.Linq;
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
            for (var i = 0; i < 3; i++) CommonData.UseLife();

            Engine.LoadScene("menu");
            Engine.Run(1f);
            Assert.False(Host.Find("UI/TitlePanel/StartButton").activeSelf);
            Assert.Contains("refused", Do("click UI/TitlePanel/StartButton"));
            Assert.Contains("Ready In: | 09:5", Do("show"));

            ResetStatic(typeof(CommonData), "_isInitialised");
            Assert.Equal(0, CommonData.LivesAvailable());
        }
    }
}
