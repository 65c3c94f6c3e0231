using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Starts the program as the example does: the shared assets, then the menu scene.</summary>
    public abstract class GameTest : TestSetup
    {
        protected GameTest()
        {
            Host.Register();
            Engine.LoadScene("menu");
            Engine.Run(0.5f);
        }

        /// <summary>Names the signed-in user in the setting and starts the menu again.</summary>
        protected static void SignIn(string user)
        {
            Environment.SetEnvironmentVariable("GAME_SIGNIN_USER", user);
            SocialManager.Initialized = false;
            Engine.LoadScene("menu");
            Engine.Run(0.5f);
        }

        protected static string Do(string command)
        {
            return Host.Run(command);
        }

        protected static T Find<T>(string path)
        {
            return Host.Find(path).GetComponent<T>();
        }

        protected static void RunUntil(Func<bool> done, float seconds = 15f)
        {
            for (var frames = (int)(seconds * 60); frames > 0 && !done(); frames--) Engine.Step();
            Assert.True(done(), "timed out");
        }

        protected static StageManager Stage { get { return UnityEngine.Object.FindObjectOfType<StageManager>(); } }

        protected static int TileCount { get { return Stage.Tiles.Cast<SwapTile>().Count(t => t != null); } }

        /// <summary>From the title, starts a game and waits until the tiles have landed.</summary>
        protected static StageManager StartStage()
        {
            Assert.Equal("", Do("click UI/TitlePanel/StartButton"));
            RunUntil(() => Engine.CurrentScene == "stage" && Stage.Tiles != null && TileCount > 0);
            Engine.Run(1.5f);
            return Stage;
        }

        /// <summary>Two cells holding the two parts of one unshielded Id; a plain pair carries no bonus.</summary>
        protected static (int x1, int y1, int x2, int y2) Pair(bool plain = false)
        {
            var tiles = Stage.Tiles.Cast<SwapTile>().Where(t => t != null && !t.IsShieldSet()).OrderBy(t => t.Bonus != null).ToList();
            foreach (var a in tiles)
                foreach (var b in tiles)
                    if (a.Id == b.Id && a.PartIndex == 0 && b.PartIndex == 1)
                    {
                        if (plain) a.Bonus = b.Bonus = null;
                        return (a.GridX, a.GridY, b.GridX, b.GridY);
                    }
            throw new InvalidOperationException("no pair on the grid");
        }

        protected static void Match((int x1, int y1, int x2, int y2) pair)
        {
            Do($"tile {pair.x1} {pair.y1}");
            Do($"tile {pair.x2} {pair.y2}");
            Engine.Run(0.1f);
        }

        /// <summary>
        /// Matches pairs until the round is complete, breaking shields on the way, and returns the
        /// round bonus text then shown.
        /// </summary>
        protected static string ClearGrid()
        {
            var difficulty = Stage.Difficulty;
            while (Stage.Difficulty == difficulty)
            {
                var shielded = Stage.Tiles.Cast<SwapTile>().FirstOrDefault(t => t != null && t.IsShieldSet());
                if (shielded != null) Do($"tile {shielded.GridX} {shielded.GridY}");
                else Match(Pair());
            }
            var bonus = GameObject.Find("Animations").GetComponentInChildren<RoundBonus>().GetComponentInChildren<TMPro.TextMeshPro>().GetParsedText();
            Engine.Run(1.5f);
            return bonus;
        }
    }
}
