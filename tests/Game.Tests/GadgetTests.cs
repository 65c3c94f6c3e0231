/*
 * Plays whole stages to check each primary gadget and addon: charging by matches, the power-up
 * after an equip click, and what a tap does while equipped. Play saves the chosen gear to
 * PlayerPrefs, gives a full start charge, starts a stage, can move it to a chosen difficulty, and
 * waits for full charge and then for the equip animation. Tests then tap cells and read the grid,
 * the selection, the timer, the charge and round stats.
 */
using System.Linq;
using Assets.Script.Stage.Gadgets;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GadgetTests : GameTest
    {
        private static BaseGadget Gadget { get { return Object.FindObjectOfType<BaseGadget>(); } }

        /// <summary>
        /// A stat not yet recorded for the round counts as 0.
        /// </summary>
        private static int Stat(UserStatId id) { return Stage.UserData.GetStat(id, UserStatScope.round) ?? 0; }

        /// <summary>Chooses the gear as the shop's dropdowns save it, starts at full charge and, when asked, equips.</summary>
        private static StageManager Play(ItemId primary, ItemId addon = ItemId.empty, bool equip = true, int difficulty = 0)
        {
            // Item ids are saved as ints under the keys the shop's equipment dropdowns write, so
            // the next stage starts with this gear.
            PlayerPrefs.SetInt("equip_primary", (int)primary);
            PlayerPrefs.SetInt("equip_cons1", (int)addon);
            // A start charge stock of 100 makes the stage begin at the full charge of 30 and
            // spends the stock.
            Object.FindObjectOfType<UserInventory>().SetStockLevel(ItemId.start_charge, 100);
            var stage = StartStage();
            // Difficulty is set one below the request, and ClearGrid then completes that round,
            // which raises it by one. For difficulty 8 it sets 7, and play goes on with the grid
            // built for 8.
            if (difficulty > 0)
            {
                stage.Difficulty = difficulty - 1;
                ClearGrid();
            }
            stage.timer.Seconds = 60;
            // 30 is the full charge, the point at which the gadget can be equipped.
            RunUntil(() => Gadget.Charge == 30f);
            if (equip)
            {
                Do("click UI/EquipButton");
                // The first tap of a test should land on a running stage with the gadget equipped,
                // so both conditions are awaited.
                RunUntil(() => !stage.PowerupAnimation.IsPlaying && stage.SubState == StageSubState.Running);
            }
            return stage;
        }

        private static SwapTile PartnerOf(SwapTile tile)
        {
            // First throws if no tile holds the other part of the same Id.
            return Stage.Tiles.Cast<SwapTile>().First(t => t != null && t.Id == tile.Id && t.PartIndex != tile.PartIndex);
        }

        /// <summary>
        /// A snapshot of the occupied cells when read; tiles matched later stay in an earlier
        /// array.
        /// </summary>
        private static SwapTile[] Tiles { get { return Stage.Tiles.Cast<SwapTile>().Where(t => t != null).ToArray(); } }

        private static void Tap(SwapTile tile) { Do($"tile {tile.GridX} {tile.GridY}"); }

        [Fact]
        public void MatchesChargeTheGadgetAndAStartChargeFillsItForThePowerUpThatDrainsToEmpty()
        {
            var stage = StartStage();
            Match(Pair(plain: true));
            // One plain match from empty gives 1.2 charge, drawn as two charge images.
            Assert.Equal(1.2f, Gadget.Charge, 3);
            Assert.Equal(2, Host.Find("UI/Equip/EquipCharge").GetComponentsInChildren<UnityEngine.UI.Image>().Length);

            Engine.LoadScene("menu");
            Engine.Run(0.5f);
            stage = Play(ItemId.equip_scanner, equip: false);
            Assert.Equal(30f, Gadget.Charge);
            Assert.Equal(0, stage.Inventory.GetStockLevel(ItemId.start_charge));
            Assert.Equal(30, Host.Find("UI/Equip/EquipCharge").GetComponentsInChildren<UnityEngine.UI.Image>().Length);

            Do("click UI/EquipButton");
            Assert.True(Gadget.IsEquipped);
            Engine.Run(0.1f);
            Assert.True(stage.PowerupAnimation.gameObject.activeSelf);
            RunUntil(() => !stage.PowerupAnimation.IsPlaying);
            Assert.False(stage.PowerupAnimation.gameObject.activeSelf);
            Engine.Run(0.1f);
            Assert.True(Host.Find("PowerupOverlay").activeSelf);

            // While equipped the charge drains, and the gadget unequips itself at 0; this waits up
            // to 45 seconds.
            RunUntil(() => !Gadget.IsEquipped, 45f);
            Assert.Equal(0f, Gadget.Charge);
            Engine.Run(0.5f);
            Assert.True(Host.Find("UI/Equip/EquipCharge").activeSelf);
        }

        [Fact]
        public void ReachingFullChargeByMatchesCountsIt()
        {
            var stage = StartStage();
            // The private field is set to 29, one short of full. The match's 1.2 would make 30.2,
            // the gadget holds it at 30, and reaching full charge is counted once.
            typeof(BaseGadget).GetField("_charge", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Gadget, 29f);
            Match(Pair(plain: true));
            Assert.Equal(30f, Gadget.Charge);
            Assert.Equal(1, Stat(UserStatId.full_charge_reached));
            Assert.True(Gadget.CanEquip);
        }

        [Fact]
        public void TheScannerMakesATappedTilesPartnersGlowAndMatchesThem()
        {
            Play(ItemId.equip_scanner);
            var tile = Tiles.First();
            var partner = PartnerOf(tile);
            // With the scanner on, tapping a tile marks its partner as an effect. Tapping the
            // partner then matches the pair and empties the first cell.
            Tap(tile);
            Assert.True(partner.IsEffect);
            Tap(partner);
            Engine.Run(0.1f);
            Assert.Null(Stage.Tiles[tile.GridX, tile.GridY]);
            Assert.Equal(1, Stat(UserStatId.equip_scanner_used));
        }

        [Fact]
        public void TheAreaGadgetSelectsTheThreeByThreeAroundATap()
        {
            var stage = Play(ItemId.equip_area, difficulty: 8);
            // At difficulty 8, a tap on (1, 1) selects the nine cells whose x and y each lie
            // within one of it.
            Tap(stage.Tiles[1, 1]);
            Assert.Equal(9, stage.SelectedTiles.Count);
            Assert.All(stage.SelectedTiles, t => Assert.True(System.Math.Abs(t.GridX - 1) <= 1 && System.Math.Abs(t.GridY - 1) <= 1));

            // This tap completes the grid, so Difficulty goes from 8 to 9. The use is therefore
            // read at game scope rather than through Stat's round scope.
            Tap(stage.Tiles[4, 1]);
            Engine.Run(0.1f);
            Assert.Equal(9, stage.Difficulty);
            Assert.Equal(1, stage.UserData.GetStat(UserStatId.equip_shotgun_used, UserStatScope.game));
        }

        [Fact]
        public void TheCrossGadgetSelectsTheTappedRowAndColumn()
        {
            Play(ItemId.equip_cross, difficulty: 8);
            Tap(Stage.Tiles[2, 1]);
            // The row and column share the tapped cell: 6 row cells plus 3 column cells, less the
            // shared one, gives 8.
            Assert.Equal(6 + 3 - 1, Stage.SelectedTiles.Count);
            Assert.All(Stage.SelectedTiles, t => Assert.True(t.GridX == 2 || t.GridY == 1));
        }

        [Fact]
        public void TheMagnetPullsInAPartnerWithinTwoCells()
        {
            Play(ItemId.equip_magnet, difficulty: 8);
            // Picks a tile whose partner lies within two cells on both axes; First throws if the
            // grid has none.
            var tile = Tiles.First(t => Tiles.Any(p => p.Id == t.Id && p.PartIndex != t.PartIndex && System.Math.Abs(p.GridX - t.GridX) <= 2 && System.Math.Abs(p.GridY - t.GridY) <= 2));
            Tap(tile);
            Engine.Run(0.1f);
            Assert.Null(Stage.Tiles[tile.GridX, tile.GridY]);
            Assert.Equal(1, Stat(UserStatId.equip_magnet_used));
        }

        [Fact]
        public void TheQuantumGadgetSelectsEveryTileOfTheSamePart()
        {
            Play(ItemId.equip_quantum, difficulty: 8);
            var tile = Tiles.First();
            Tap(tile);
            Assert.Equal(Tiles.Count(t => t.Id == tile.Id && t.PartIndex == tile.PartIndex), Stage.SelectedTiles.Count);
            Tap(PartnerOf(tile));
            Engine.Run(0.1f);
            // Matching removes every tile of that Id, not only the two tapped.
            Assert.DoesNotContain(Tiles, t => t.Id == tile.Id);
            Assert.Equal(1, Stat(UserStatId.equip_quantum_used));
        }

        [Fact]
        public void TheTimeSnatchAddsASecondForAMatch()
        {
            var stage = Play(ItemId.equip_time_snatch);
            var pair = Pair(plain: true);
            // The clock is set after the pair is chosen. The match adds one second, and the lower
            // bound leaves 0.2 s for the 0.1 s that Match runs.
            stage.timer.Seconds = 10;
            Match(pair);
            Assert.InRange(stage.timer.Seconds, 10.8f, 11f);
        }

        [Fact]
        public void TheSmasherNeverEquipsAndMatchesShieldedTiles()
        {
            // Single requires exactly one shielded tile at difficulty 12. Even at full charge the
            // smasher cannot be equipped, yet its shielded pair still matches.
            Play(ItemId.equip_smasher, equip: false, difficulty: 12);
            Assert.False(Gadget.CanEquip);
            var shielded = Tiles.Single(t => t.IsShieldSet());
            var partner = PartnerOf(shielded);
            Tap(shielded);
            Tap(partner);
            Engine.Run(0.1f);
            Assert.Null(Stage.Tiles[shielded.GridX, shielded.GridY]);
        }

        [Fact]
        public void TheStandardGadgetPlaysPlainlyWhenEquipped()
        {
            Play(ItemId.empty);
            Assert.IsType<StandardGadget>(Gadget);
            Match(Pair(plain: true));
            Assert.Equal(1, Stat(UserStatId.people_saved));
        }

        [Fact]
        public void TheJammerStopsSwappersWhileEquipped()
        {
            Play(ItemId.empty, ItemId.addon_jammer, difficulty: 17);
            // Swappers are tiles whose Swapper object is active. Their cells are recorded, then
            // compared in order after 2.5 seconds.
            var swappers = Tiles.Where(t => t.Swapper.gameObject.activeSelf).ToList();
            var cells = swappers.Select(t => (t.GridX, t.GridY)).ToList();
            Engine.Run(2.5f);
            Assert.Equal(cells, swappers.Select(t => (t.GridX, t.GridY)).ToList());
        }

        [Fact]
        public void SlowTimeSlowsTheClockWhileEquipped()
        {
            Play(ItemId.empty, ItemId.addon_slow_time);
            Engine.Step();
            Assert.Equal(0.75f, Time.timeScale);
        }

        [Fact]
        public void RandomClearSometimesClearsTheWholeGridOnAMatch()
        {
            var stage = Play(ItemId.empty, ItemId.addon_random_clear);
            // Finds the first seed below 1000 whose first Random.Range(0, 24) draw is 1; First
            // throws if there is none. Reseeding just before the match makes that draw come up, so
            // the whole grid clears and Difficulty rises by one.
            var seed = Enumerable.Range(0, 1000).First(s =>
            {
                Random.InitState(s);
                return Random.Range(0, 24) == 1;
            });
            Random.InitState(seed);
            var difficulty = stage.Difficulty;
            Match(Pair());
            Assert.Equal(difficulty + 1, stage.Difficulty);
        }

        [Fact]
        public void TheSmasherAddonDealsThreeShieldDamage()
        {
            Play(ItemId.empty, ItemId.addon_smasher, difficulty: 12);
            var shielded = Tiles.Single(t => t.IsShieldSet());
            Tap(shielded);
            Assert.False(shielded.IsShieldSet());
        }

        [Fact]
        public void ChargeDurationSlowsTheDrain()
        {
            Play(ItemId.empty, ItemId.addon_charge_duration);
            // After five seconds equipped, about 27 of the 30 charge is left, roughly 0.6 drained
            // per second with this addon.
            Engine.Run(5f);
            Assert.InRange(Gadget.Charge, 26.5f, 27.5f);
        }

        [Fact]
        public void ChargeSpeedChargesMorePerMatch()
        {
            // No start charge is given here, and one plain match shows 1.4 against the 1.2 seen
            // without the addon.
            PlayerPrefs.SetInt("equip_cons1", (int)ItemId.addon_charge_speed);
            StartStage();
            Match(Pair(plain: true));
            Assert.Equal(1.4f, Gadget.Charge, 3);
        }
    }
}
