/*
 * Unit tests of UserStats and UserAchievements on bare GameObjects, with no scene loaded. NewStats
 * builds and initialises a stats component. A second NewStats reads back what the first one saved
 * in this test's preferences file, which is how persistence is checked. Achievement completion is
 * checked against a two-criteria definition built by Definition.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StatsAndAchievementsTests : TestSetup
    {
        private static UserStats NewStats()
        {
            var stats = new GameObject("UserData").AddComponent<UserStats>();
            // Only an empty definition list is supplied before Initialise, yet people_saved can
            // still be written and read.
            stats.store = new List<UserStatDefinition>();
            stats.Initialise();
            return stats;
        }

        [Fact]
        public void RoundValuesPassIntoGameAndTotalWithHighsAndLowsAndAreReadBack()
        {
            var stats = NewStats();
            stats.IncrementStat(UserStatId.people_saved, UserStatScope.round, 5);
            // Each round propagation adds the round value to game, resets round to 0 and tracks
            // the round high and low. Rounds of 5 and 3 give game 8, high 5 and low 3.
            stats.PropagateStats(UserStatScope.round);
            stats.IncrementStat(UserStatId.people_saved, UserStatScope.round, 3);
            stats.PropagateStats(UserStatScope.round);

            Assert.Equal(8, stats.GetStat(UserStatId.people_saved, UserStatScope.game));
            Assert.Equal(0, stats.GetStat(UserStatId.people_saved, UserStatScope.round));
            Assert.Equal(5, stats.GetStat(UserStatId.people_saved, UserStatScope.round_high));
            Assert.Equal(3, stats.GetStat(UserStatId.people_saved, UserStatScope.round_low));

            // Propagating the game scope after this one game sets total, game-high and game-low to
            // 8 and clears game. A new instance reads these back.
            stats.PropagateStats(UserStatScope.game);
            var reread = NewStats();
            Assert.Equal(8, reread.GetStat(UserStatId.people_saved, UserStatScope.total));
            Assert.Equal(8, reread.GetStat(UserStatId.people_saved, UserStatScope.game_high));
            Assert.Equal(8, reread.GetStat(UserStatId.people_saved, UserStatScope.game_low));
            Assert.Equal(0, reread.GetStat(UserStatId.people_saved, UserStatScope.game));
        }

        [Fact]
        public void AnAchievementCompletesOnlyWhenBothCriteriaHoldAndReloadsCompleted()
        {
            var stats = NewStats();
            var inventory = new GameObject("Inventory").AddComponent<UserInventory>();
            inventory.Initialise();
            var achievements = new GameObject("Achievements").AddComponent<UserAchievements>();
            // Stats and inventory are wired through fields before Initialise.
            achievements.stats = stats;
            achievements.inventory = inventory;
            achievements.store = new List<UserAchievementDefinition> { Definition() };
            achievements.Initialise();
            var achievement = achievements.GetAchievement(UserAchievementId.first_rescue);

            // Two rescues pass the first criterion, since 2 is more than 1, but start_charge is
            // still 0. Setting it to 50 completes the achievement.
            stats.IncrementStat(UserStatId.people_saved, UserStatScope.round, 2);
            achievements.UpdateAll();
            Assert.False(achievement.IsCompleted);

            inventory.SetStockLevel(ItemId.start_charge, 50);
            achievements.UpdateAll();
            Assert.True(achievement.IsCompleted);

            // A fresh definition initialised on the same stats and inventory, with null as the
            // third argument, reports completed.
            var reloaded = Definition();
            reloaded.Initialise(stats, inventory, null);
            Assert.True(reloaded.IsCompleted);
        }

        /// <summary>
        /// Requires round people_saved above 1 and start_charge stock above 0, each met once.
        /// </summary>
        private static UserAchievementDefinition Definition()
        {
            var saved = ScriptableObject.CreateInstance<UserStatCriteria>();
            saved.CriteriaId = "saved";
            saved.StatId = UserStatId.people_saved;
            saved.StatScope = UserStatScope.round;
            saved.Equality = UserStatEquality.MoreThan;
            saved.Value1 = 1;
            saved.RepeatCount = 1;
            var charge = ScriptableObject.CreateInstance<InventoryCriteria>();
            charge.CriteriaId = "charge";
            charge.ItemId = ItemId.start_charge;
            charge.Equality = UserStatEquality.MoreThan;
            charge.Value1 = 0;
            charge.RepeatCount = 1;
            var definition = ScriptableObject.CreateInstance<UserAchievementDefinition>();
            definition.Id = UserAchievementId.first_rescue;
            definition.Criteria = new List<BaseCriteria> { saved, charge };
            return definition;
        }
    }
}
