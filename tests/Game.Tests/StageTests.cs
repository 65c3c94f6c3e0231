/*
 * Play-through tests of the tile-matching stage. Each test starts a stage, chooses tiles by grid
 * cell and taps them with "tile x y" commands or through Match and Pair. It then checks the tile
 * grid, the timer, stats, currency, pooling and the UI panels. Stage.Difficulty is set by hand
 * before ClearGrid, which deals the next grid one difficulty higher, so features gated by
 * difficulty can be reached at once. Timers, animations and scene loads only advance inside
 * Engine.Run and RunUntil, which is why every timed check follows an explicit run.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StageTests : GameTest
    {
        [Fact]
        public void AMatchSavesThePairAndClearingTheGridDealsTheNextDifficulty()
        {
            var stage = StartStage();
            // A new stage starts with 18 to 20 seconds on the timer and six tiles on the grid.
            Assert.InRange(stage.timer.Seconds, 18f, 20f);
            Assert.Equal(6, TileCount);
            var pair = Pair(plain: true);
            var first = stage.Tiles[pair.x1, pair.y1];

            Match(pair);
            // A match empties both cells and hides the first tile. It also adds one rescue to the
            // round stats, one to the "points" preference and some charge to the gadget.
            Assert.Null(stage.Tiles[pair.x1, pair.y1]);
            Assert.Null(stage.Tiles[pair.x2, pair.y2]);
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, stage.UserData.GetStat(UserStatId.people_saved, UserStatScope.round));
            Assert.Equal(1, PlayerPrefs.GetInt("points"));
            Assert.True(UnityEngine.Object.FindObjectOfType<BaseGadget>().Charge > 0);

            // From difficulty 3, ClearGrid returns one of three rating banners, deals difficulty 4
            // with twelve tiles and leaves more than 18 seconds on the timer.
            stage.Difficulty = 3;
            Assert.Contains(ClearGrid(), new[] { "EXCELLENT!", "GREAT!", "SCRAPED!" });
            Assert.Equal(4, stage.Difficulty);
            Assert.Equal(12, TileCount);
            Assert.True(stage.timer.Seconds > 18f);
        }

        [Fact]
        public void AMismatchOrARetapDeselectsAndMatchedTilesAreReusedFromThePool()
        {
            var stage = StartStage();
            // Tiles is a two-dimensional array with empty cells, so Cast flattens it and the nulls
            // are filtered out.
            var tiles = stage.Tiles.Cast<SwapTile>().Where(t => t != null).ToList();
            var a = tiles[0];
            // The pick guarantees a mismatch: either a different Id, or the same Id with the same
            // PartIndex. A match therefore needs the same Id with a different PartIndex.
            var other = tiles.First(t => t != a && (t.Id != a.Id || t.PartIndex == a.PartIndex));

            Do($"tile {a.GridX} {a.GridY}");
            Assert.True(a.IsSelected);
            // Tapping a selected tile again deselects it and leaves SelectedTiles empty.
            Do($"tile {a.GridX} {a.GridY}");
            Assert.False(a.IsSelected);
            Assert.Empty(stage.SelectedTiles);

            // A mismatched second tap clears both selections and removes nothing, so six tiles
            // remain.
            Do($"tile {a.GridX} {a.GridY}");
            Do($"tile {other.GridX} {other.GridY}");
            Assert.False(a.IsSelected);
            Assert.False(other.IsSelected);
            Assert.Empty(stage.SelectedTiles);
            Assert.Equal(6, TileCount);

            var pair = Pair();
            var matched = stage.Tiles[pair.x1, pair.y1];
            Match(pair);
            // A matched tile is renamed "pool_item" and handed back to TilePool. Contains
            // enumerates lazily, so it stops at the first of up to 16 draws for that Id that
            // returns the same object.
            Assert.Equal("pool_item", matched.name);
            Assert.Contains(matched, Enumerable.Range(0, 16).Select(i => TilePool.GetTile(matched.Id)));
        }

        [Fact]
        public void ABonusTilePaysOutWhenItsPairIsMatched()
        {
            var stage = StartStage();
            var pair = Pair(plain: true);
            // A plain pair gets the BonusCoins bonus taken from a tile template, and matching it
            // adds exactly 50 to the currency.
            stage.Tiles[pair.x2, pair.y2].Bonus = GameAssets.TileTemplates.First(t => t.Bonus is BonusCoins).Bonus;
            var coins = stage.Inventory.currency;

            Match(pair);
            Assert.Equal(coins + 50, stage.Inventory.currency);
        }

        [Fact]
        public void WhenTheTimerRunsOutTheGameEndsAndTheMenuShowsTheGameover()
        {
            var stage = StartStage();
            Match(Pair());
            // Only 0.2 s is left. The electrocution animation must appear within 2 s, and the wait
            // then continues until the menu scene has run at least one frame.
            stage.timer.Seconds = 0.2f;

            RunUntil(() => GameObject.Find("Animations")?.GetComponentInChildren<ElectrocutionAnim>() != null, 2f);
            RunUntil(() => Engine.CurrentScene == "menu" && Engine.FrameCount > 0);
            Engine.Run(0.5f);
            Assert.True(Host.Find("UI/ShopPanel").activeSelf);
            var stats = Object.FindObjectOfType<UserStats>();
            var saved = stats.GetStat(UserStatId.people_saved, UserStatScope.total);
            Assert.True(saved > 0);
            // After a single game the game-high value equals the total.
            Assert.Equal(saved, stats.GetStat(UserStatId.people_saved, UserStatScope.game_high));
            // Six tiles minus the one matched pair leaves four, which are counted as people lost.
            Assert.Equal(4, stats.GetStat(UserStatId.people_lost, UserStatScope.total));

            // Leaving the shop plays the game-over animation. After 1.2 s the panel shows the
            // saved count and a "You" row on the leaderboard.
            Do("click UI/ShopPanel/BackButton");
            Assert.Equal("main", Find<Animator>("UI/TitlePanel/GameoverAnimation").CurrentState);
            Engine.Run(1.2f);
            var screen = Do("show");
            Assert.Contains($"ScoreText: You saved {saved} people!", screen);
            Assert.Contains("Leaderboard/Scroll/Viewport/Content/LeaderboardEntry(Clone)/Username: You", screen);

            // Closing the game-over panel hides it and brings back the start button.
            Do("click UI/TitlePanel/GameoverPanel/CloseButton");
            Engine.Run(0.5f);
            Assert.False(Host.Find("UI/TitlePanel/GameoverPanel").activeSelf);
            Assert.True(Host.Find("UI/TitlePanel/StartButton").activeSelf);
        }

        [Fact]
        public void ShieldsTakeThreeHitsFromDifficultyTwelveAndSwappersTradePlacesFromSeventeen()
        {
            var stage = StartStage();
            // Difficulty 11 plus ClearGrid deals difficulty 12 with exactly one shielded tile. Two
            // taps leave the shield on and the tile unselected; the third tap breaks it, counts
            // one gem_smash and plays ShieldBreak.
            stage.Difficulty = 11;
            ClearGrid();
            var shielded = stage.Tiles.Cast<SwapTile>().Single(t => t != null && t.IsShieldSet());
            for (var hit = 0; hit < 2; hit++) Do($"tile {shielded.GridX} {shielded.GridY}");
            Assert.True(shielded.IsShieldSet());
            Assert.False(shielded.IsSelected);
            Do($"tile {shielded.GridX} {shielded.GridY}");
            Assert.False(shielded.IsShieldSet());
            Assert.Equal(1, stage.UserData.GetStat(UserStatId.gem_smash, UserStatScope.round));
            Assert.NotNull(GameObject.Find("Animations").GetComponentInChildren<ShieldBreak>());

            // Difficulty 17 deals exactly two swappers. After 2.2 s they have traded cells, both
            // in their own coordinates and in the Tiles array.
            stage.Difficulty = 16;
            ClearGrid();
            var swappers = stage.Tiles.Cast<SwapTile>().Where(t => t != null && t.Swapper.gameObject.activeSelf).ToList();
            Assert.Equal(2, swappers.Count);
            var cells = swappers.Select(t => (t.GridX, t.GridY)).ToList();
            Engine.Run(2.2f);
            Assert.Equal(cells[1], (swappers[0].GridX, swappers[0].GridY));
            Assert.Equal(cells[0], (swappers[1].GridX, swappers[1].GridY));
            Assert.Same(swappers[0], stage.Tiles[cells[1].Item1, cells[1].Item2]);
        }

        [Fact]
        public void PauseStopsTimeEndGameAsksAndQuitReturnsToTheMenu()
        {
            var stage = StartStage();
            // While paused, one second of engine time leaves the timer unchanged; after resuming
            // it counts down again.
            Do("click UI/PauseButton");
            var seconds = stage.timer.Seconds;
            Engine.Run(1f);
            Assert.Equal(seconds, stage.timer.Seconds);
            Assert.True(Host.Find("UI/PausePanel").activeSelf);

            Do("click UI/PausePanel/ResumeButton");
            Engine.Run(0.5f);
            Assert.True(stage.timer.Seconds < seconds);

            Do("click UI/PauseButton");
            // EndGame opens a confirmation that Cancel hides. The games_quit total is read first
            // as a baseline, and Quit then raises it by one and returns to the title in the menu
            // scene.
            Do("click UI/PausePanel/EndGameButton");
            Assert.True(Host.Find("UI/PausePanel/ExitConfirm").activeSelf);
            Do("click UI/PausePanel/ExitConfirm/CancelButton");
            Assert.False(Host.Find("UI/PausePanel/ExitConfirm").activeSelf);
            Do("click UI/PausePanel/EndGameButton");
            var quits = stage.UserData.GetStat(UserStatId.games_quit, UserStatScope.total);
            Do("click UI/PausePanel/ExitConfirm/QuitButton");
            Engine.Run(0.2f);
            Assert.Equal(quits + 1, stage.UserData.GetStat(UserStatId.games_quit, UserStatScope.total));
            RunUntil(() => Engine.CurrentScene == "menu");
            Engine.Run(0.5f);
            Assert.True(Host.Find("UI/TitlePanel").activeSelf);
        }

        [Fact]
        public void NewGameClosesTheDoorsAndReloadsTheStage()
        {
            StartStage();
            Do("click UI/PauseButton");
            Do("click UI/PausePanel/NewGameButton");
            Engine.Run(0.3f);
            Assert.NotNull(Host.Find("UI/TransitionDoor(Clone)"));
            // The current Stage is kept so that RunUntil waits for the reloaded stage instead of
            // returning at once.
            var before = Stage;
            RunUntil(() => Stage != null && Stage != before);
            Assert.Equal("stage", Engine.CurrentScene);
        }
    }
}
