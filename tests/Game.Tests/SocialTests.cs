/*
 * Tests leaderboard, sign-in and achievement flows against GameService, whose Reported,
 * Achievements and ranked lists the tests read and change directly. Other users' scores are seeded
 * through ReportAs, the player signs in, and ShowLeaderboard opens the game-over panel and loads
 * it. Rows then turns the rendered LeaderboardEntry objects into short strings for exact
 * comparison. Time only moves inside Engine.Run, so each UI step is followed by a short run before
 * anything is checked.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SocialTests : GameTest
    {
        /// <summary>
        /// Root path of the leaderboard UI; the login prompt, the Week and Friends tabs and the
        /// scroll content all sit below it.
        /// </summary>
        private const string Board = "UI/TitlePanel/GameoverPanel/Leaderboard";

        /// <summary>
        /// Sets GAME_SIGNIN_USER before authenticating, so the score is reported under that name,
        /// as the "1 bob 30" row later shows. The variable is not cleared afterwards.
        /// </summary>
        private static void ReportAs(string user, long score)
        {
            Environment.SetEnvironmentVariable("GAME_SIGNIN_USER", user);
            GameService.LocalUser.Authenticate(ok => { });
            Social.ReportScore(score, LeaderboardManager.SocialLeaderboardId, ok => { });
        }

        /// <summary>
        /// Reads entries in child order and formats each as rank, name and score, adding " *" to
        /// the selected row, for example "2 alice 12 *".
        /// </summary>
        private static string[] Rows()
        {
            return Host.Find(Board + "/Scroll/Viewport/Content").GetComponentsInChildren<LeaderboardEntry>()
                .Select(e => e.rank.text + " " + e.username.text + " " + e.score.text + (e.Selected ? " *" : "")).ToArray();
        }

        /// <summary>
        /// Load runs as a coroutine started on the TitlePanel, and the half-second run gives it
        /// time to fill the list before Rows reads it.
        /// </summary>
        private static void ShowLeaderboard()
        {
            Host.Find("UI/TitlePanel/GameoverPanel").SetActive(true);
            Object.FindObjectOfType<TitlePanel>().StartCoroutine(Object.FindObjectOfType<LeaderboardManager>().Load());
            Engine.Run(0.5f);
        }

        [Fact]
        public void SignedOutTheLeaderboardAsksToLogInAndShowsTheLocalBest()
        {
            Object.FindObjectOfType<UserStats>().SetStat(UserStatId.people_saved, UserStatScope.game, 7);
            // Propagating the game scope carries the 7 onward into the total and game-high values,
            // which the signed-out board then shows as "1 You 7".
            Object.FindObjectOfType<UserStats>().PropagateStats(UserStatScope.game);
            ShowLeaderboard();
            Assert.True(Host.Find(Board + "/Login").activeSelf);
            Assert.StartsWith("Log in to", Find<TextMeshProUGUI>(Board + "/Login/Text").text);
            Assert.Equal(new[] { "1 You 7" }, Rows());
        }

        [Fact]
        public void SignedInTheLeaderboardRanksTheServiceScoresHighlightsThePlayerAndFilters()
        {
            // Scores for bob (30) and carol (5) are reported before alice signs in and reports 12,
            // giving a ranked order of 30, 12, 5.
            ReportAs("bob", 30);
            ReportAs("carol", 5);
            SignIn("alice");
            Assert.Contains("Social: Logged in successfully", Log);
            Social.ReportScore(12, LeaderboardManager.SocialLeaderboardId, ok => { });
            // Moves bob's reported date 30 days back through reflection. The all-time view still
            // ranks him first, but the Week filter at the next step drops him. Single throws if
            // bob has more than one report.
            GameService.Reported.Single(s => s.userID == "bob").GetType().GetProperty("date").SetValue(GameService.Reported.Single(s => s.userID == "bob"), DateTime.Now.AddDays(-30));

            ShowLeaderboard();
            Assert.False(Host.Find(Board + "/Login").activeSelf);
            Assert.Equal(new[] { "1 bob 30", "2 alice 12 *", "3 carol 5" }, Rows());
            // Entry [1] is alice's highlighted row; 0.3 s later its rank text has alpha below 1,
            // so the highlight animates the rank colour.
            var rank = Find<LeaderboardEntry>(Board + "/Scroll/Viewport/Content/LeaderboardEntry(Clone)[1]").rank;
            Engine.Run(0.3f);
            Assert.True(rank.color.a < 1f);

            Do($"click {Board}/Week");
            Engine.Run(0.5f);
            Assert.Equal(new[] { "1 alice 12 *", "2 carol 5" }, Rows());
            // After the Friends tab only alice's own row is left.
            Do($"click {Board}/Friends");
            Engine.Run(0.5f);
            Assert.Equal(new[] { "1 alice 12 *" }, Rows());
        }

        [Fact]
        public void SignedInAnAchievementCompletedInPlayIsReportedAndLoadsBackCompleted()
        {
            SignIn("alice");
            var stats = Object.FindObjectOfType<UserStats>();
            var achievements = Object.FindObjectOfType<UserAchievements>();
            // The stat lands in a preference key prefixed with the signed-in user, and UpdateAll
            // reports first_rescue to the service at 100.
            stats.IncrementStat(UserStatId.people_saved, UserStatScope.game, 1);
            Assert.Equal(1, PlayerPrefs.GetInt("alice:people_saved:game"));
            achievements.UpdateAll();
            Assert.Equal(100, GameService.Achievements["alice"]["achievement_first_rescue"]);

            // A fresh preferences file plus rebuilt assets removes alice's local progress, so the
            // completed first_rescue after signing in again must come from the service record.
            // This test deletes its own file at the end.
            Environment.SetEnvironmentVariable("GAME_PREFS", Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".prefs"));
            GameAssets.Make();
            SignIn("alice");
            Assert.True(Object.FindObjectOfType<UserAchievements>().GetAchievement(UserAchievementId.first_rescue).IsCompleted);
            Assert.False(Object.FindObjectOfType<UserAchievements>().GetAchievement(UserAchievementId.well_equipped).IsCompleted);
            File.Delete(Environment.GetEnvironmentVariable("GAME_PREFS"));
        }

        [Fact]
        public void SignedInTheTitleReportsTheGameoverScoreAndShowsTheServiceBest()
        {
            SignIn("alice");
            // With IsMeltdown set, opening the title panel reports GameoverScore 42, which becomes
            // the only all-time global entry.
            CommonData.IsMeltdown = true;
            CommonData.GameoverScore = 42;
            Object.FindObjectOfType<MenuManager>().OpenPanel("title");
            Assert.Equal(42, GameService.Ranked(LeaderboardManager.SocialLeaderboardId, UnityEngine.SocialPlatforms.TimeScope.AllTime, UnityEngine.SocialPlatforms.UserScope.Global).Single().value);

            // Meltdown is cleared and the menu reloaded, so the Best text shows 42 from the
            // service rather than a score from a new game over.
            CommonData.IsMeltdown = false;
            Engine.LoadScene("menu");
            Engine.Run(0.5f);
            Assert.Contains("Best/Text: Personal Best |  | 42", Do("show"));
        }
    }
}
