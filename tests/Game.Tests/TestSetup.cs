/*
 * Base class for the tests. The constructor points GAME_PREFS at a new temporary file, clears the
 * sign-in user, resets static program state and the GameService records, and loads an empty scene.
 * Dispose saves preferences and deletes that file. Parallel runs are disabled because environment
 * variables and static fields are shared across the whole process.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Collects every Engine log line, for example the sign-in success message that is checked.
        /// </summary>
        protected readonly List<string> Log = new List<string>();
        /// <summary>
        /// A new Guid per test instance keeps preference files apart.
        /// </summary>
        protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".prefs");

        protected TestSetup()
        {
            Environment.SetEnvironmentVariable("GAME_PREFS", PrefsFile);
            Environment.SetEnvironmentVariable("GAME_SIGNIN_USER", null);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.GetTempPath());
            // A new start of the program: its static state begins afresh.
            ResetStatic(typeof(CommonData), "_isInitialised");
            // Resets the store controller and extension fields held by both purchasing classes.
            ResetStatic(typeof(UserShop), "m_StoreController");
            ResetStatic(typeof(UserShop), "m_StoreExtensionProvider");
            ResetStatic(typeof(CompleteProject.Purchaser), "m_StoreController");
            ResetStatic(typeof(CompleteProject.Purchaser), "m_StoreExtensionProvider");
            SocialManager.Initialized = false;
            CommonData.IsMeltdown = false;
            CommonData.TransitionMenuName = null;
            Time.timeScale = 1f;
            Engine.LogHandler = Log.Add;
            Engine.Scenes["empty"] = () => { };
            Engine.LoadScene("empty");
            GameService.Reported.Clear();
            GameService.Achievements.Clear();
            GameService.Users.Clear();
            // Authenticating with no user set leaves the local user signed out.
            GameService.LocalUser.Authenticate(ok => { });
        }

        /// <summary>
        /// Sets a private static field to its default value: zero or false for value types, null
        /// otherwise. A wrong field name makes GetField return null and SetValue throw.
        /// </summary>
        protected static void ResetStatic(Type type, string field)
        {
            var info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
            info.SetValue(null, info.FieldType.IsValueType ? Activator.CreateInstance(info.FieldType) : null);
        }

        public void Dispose()
        {
            PlayerPrefs.Save();
            File.Delete(PrefsFile);
        }
    }
}
