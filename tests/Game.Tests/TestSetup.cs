using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts on its own preferences file, signed out, with no scene.</summary>
    public abstract class TestSetup : IDisposable
    {
        protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".prefs");

        protected TestSetup()
        {
            Environment.SetEnvironmentVariable("GAME_PREFS", PrefsFile);
            Environment.SetEnvironmentVariable("GAME_SIGNIN_USER", null);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.GetTempPath());
            typeof(CommonData).GetField("_isInitialised", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            SocialManager.Initialized = false;
            CommonData.IsMeltdown = false;
            CommonData.TransitionMenuName = null;
            Time.timeScale = 1f;
            Engine.Scenes["empty"] = () => { };
            Engine.LoadScene("empty");
            GameService.LocalUser.Authenticate(ok => { });
        }

        public void Dispose()
        {
            File.Delete(PrefsFile);
        }
    }
}
