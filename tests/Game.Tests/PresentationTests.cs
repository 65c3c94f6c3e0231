/*
 * Checks presentation through the running game: music and sound clips per event, the saved mute
 * toggle, credit link clicks, the screenshot key, and the animated effect components. Playing
 * reports which clips an object's audio sources are playing. This lets each step assert the one
 * clip an event should start.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class PresentationTests : GameTest
    {
        private static string[] Playing(string path)
        {
            return Host.Find(path).GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
        }

        [Fact]
        public void EachEventCrossFadesItsClipAndTheVolumeToggleMutesBothSourcesAndIsSaved()
        {
            Assert.Equal(new[] { "title_music" }, Playing("Music"));
            // The mute survives a menu reload: the toggle comes back off and both Music sources
            // stay muted.
            Do("click UI/VolumeToggle");
            Assert.All(Host.Find("Music").GetComponents<AudioSource>(), s => Assert.True(s.mute));
            Assert.Equal(2, Host.Find("Music").GetComponents<AudioSource>().Length);
            Assert.Equal(0, PlayerPrefs.GetInt("prefs_audio_mute"));
            Engine.LoadScene("menu");
            Engine.Run(0.2f);
            Assert.False(Find<Toggle>("UI/VolumeToggle").isOn);
            Assert.All(Host.Find("Music").GetComponents<AudioSource>(), s => Assert.True(s.mute));

            var stage = StartStage();
            Assert.Equal(new[] { "stage_music" }, Playing("BgAudio"));
            // The mute carries into the stage's background and effect sources.
            Assert.All(Host.Find("BgAudio").GetComponents<AudioSource>().Concat(Host.Find("Sfx").GetComponents<AudioSource>()), s => Assert.True(s.mute));
            var tiles = stage.Tiles.Cast<SwapTile>().Where(t => t != null).ToList();
            Do($"tile {tiles[0].GridX} {tiles[0].GridY}");
            // A tile that cannot pair with the first, being of another Id or the same part, so the
            // two taps give a mismatch.
            var other = tiles.First(t => t != tiles[0] && (t.Id != tiles[0].Id || t.PartIndex == tiles[0].PartIndex));
            Do($"tile {other.GridX} {other.GridY}");
            Engine.Run(0.2f);
            Assert.Equal(new[] { "mismatch" }, Playing("Sfx"));
            Match(Pair());
            Engine.Run(0.2f);
            Assert.Equal(new[] { "match" }, Playing("Sfx"));
            ClearGrid();
            Assert.Equal(new[] { "round_complete" }, Playing("Sfx"));

            // A tenth of a second left ends the game. After the game-over music, the menu returns
            // with the shop panel open.
            stage.timer.Seconds = 0.1f;
            Engine.Run(1.2f);
            Assert.Equal(new[] { "gameover_music" }, Playing("BgAudio"));
            // FrameCount above 0 means the new menu has run at least one frame.
            RunUntil(() => Engine.CurrentScene == "menu" && Engine.FrameCount > 0);
            Engine.Run(0.2f);
            Assert.True(Host.Find("UI/ShopPanel").activeSelf);
            Assert.All(Host.Find("Music").GetComponents<AudioSource>(), s => Assert.True(s.mute));
        }

        [Fact]
        public void AShieldHitAndThePowerUpPlayTheirEffects()
        {
            Object.FindObjectOfType<UserInventory>().SetStockLevel(ItemId.start_charge, 100);
            var stage = StartStage();
            // Difficulty 11 and a cleared round give the difficulty 12 grid, with the one shielded
            // tile Single needs.
            stage.Difficulty = 11;
            ClearGrid();
            var shielded = stage.Tiles.Cast<SwapTile>().Single(t => t != null && t.IsShieldSet());
            Do($"tile {shielded.GridX} {shielded.GridY}");
            Engine.Run(0.2f);
            Assert.Equal(new[] { "shield_hit" }, Playing("Sfx"));
            Do("click UI/EquipButton");
            Engine.Run(0.2f);
            Assert.Equal(new[] { "powerup" }, Playing("Sfx"));
        }

        [Fact]
        public void ClickingALinkOfTheCreditsOpensItsAddressAndBesideThemNothing()
        {
            var credits = Find<TextMeshProUGUI>("UI/TitlePanel/Buttons/CreditsPanel/Credits");
            // Edges are taken from position as the text's centre. The loop then clicks 5 rows by
            // 100 columns, 6 units apart across and 12 down, starting 3 in and 6 down: 500 clicks.
            var left = credits.rectTransform.position.x - credits.rectTransform.sizeDelta.x / 2;
            var top = credits.rectTransform.position.y + credits.rectTransform.sizeDelta.y / 2;
            for (var row = 0; row < 5; row++)
                for (var column = 0; column < 100; column++)
                    Do($"click UI/TitlePanel/Buttons/CreditsPanel/Credits {left + 3 + column * 6} {top - 6 - row * 12}");

            var opened = Log.Where(l => l.StartsWith("OpenURL: ")).Distinct().ToList();
            // Across all clicks, 11 distinct links opened.
            Assert.Equal(11, opened.Count);
            Assert.Contains("OpenURL: https://fonts.google.com/specimen/Press+Start+2P", opened);
            Log.Clear();
            // The first grid point is clicked again, and then a point 20 units left of the text.
            // Neither opens anything.
            Do($"click UI/TitlePanel/Buttons/CreditsPanel/Credits {left + 3} {top - 6}");
            Do($"click UI/TitlePanel/Buttons/CreditsPanel/Credits {left - 20} {top - 6}");
            Assert.DoesNotContain(Log, l => l.StartsWith("OpenURL"));
        }

        [Fact]
        public void PressingKSavesAScreenshotNamedWithItsSizeAndTime()
        {
            var folder = Path.Combine(Application.dataPath, "screenshots");
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            Do("key k");
            // The name carries the 2550x3300 size and a timestamp. The file count must rise by
            // exactly one, and the shot is deleted afterwards.
            var shot = Directory.GetFiles(folder, "screen_2550x3300_*.png");
            Assert.Equal(before + 1, Directory.GetFiles(folder).Length);
            Assert.NotEmpty(shot);
            foreach (var file in shot) File.Delete(file);
        }

        [Fact]
        public void TheEffectComponentsChangeWhatTheyDrive()
        {
            var arcade = Find<Animator>("TitleBack/Arcade");
            var frame = Find<SpriteRenderer>("TitleBack/Arcade").sprite;
            // Forcing selection 7 must reach the play state within 2.1 s and change the shown
            // sprite.
            arcade.SetInteger("ArcadeAnimSelect", 7);
            Engine.Run(2.1f);
            Assert.Equal("play", arcade.CurrentState);
            Assert.NotSame(frame, Find<SpriteRenderer>("TitleBack/Arcade").sprite);
            var picked = new System.Collections.Generic.HashSet<int> { arcade.GetInteger("ArcadeAnimSelect") };
            // Each pass sleeps 7 ms and runs 4 s. Up to 40 passes collect selections until two
            // differ, and they must be exactly 0 and 1.
            for (var exit = 0; exit < 40 && picked.Count < 2; exit++)
            {
                System.Threading.Thread.Sleep(7);
                Engine.Run(4f);
                picked.Add(arcade.GetInteger("ArcadeAnimSelect"));
            }
            Assert.Equal(new[] { 0, 1 }, picked.OrderBy(v => v));

            StartStage();
            var glow = Find<Image>("UI/Equip/Glow").color;
            var warning = Find<MeshRenderer>("Warning").enabled;
            var ready = Find<Text>("UI/Equip/ReadyText").enabled;
            var fan = Find<Transform>("Fan").rotation.zAngle;
            var background = Find<Transform>("Background").position;
            var siren = Find<SpriteRenderer>("Siren").enabled;
            bool flashed = false, blinked = false, sirenFlashed = false;
            // Over 40 frames, each of these flags records whether that part toggled at least once.
            for (var step = 0; step < 40; step++)
            {
                Engine.Step();
                flashed |= warning != Find<MeshRenderer>("Warning").enabled;
                blinked |= ready != Find<Text>("UI/Equip/ReadyText").enabled;
                sirenFlashed |= siren != Find<SpriteRenderer>("Siren").enabled;
            }
            Assert.True(flashed);
            Assert.True(blinked);
            Assert.True(sirenFlashed);
            Assert.NotEqual(glow, Find<Image>("UI/Equip/Glow").color);
            Assert.NotEqual(fan, Find<Transform>("Fan").rotation.zAngle);
            Assert.NotEqual(background.y, Find<Transform>("Background").position.y);
            Assert.Equal(90f, Find<Transform>("Floor").rotation.zAngle, 2);

            var door = Find<DoorControl>("ExitDoor");
            door.IsOpen = true;
            Assert.Equal("door_open", door.GetComponent<MeshRenderer>().sharedMaterial.name);

            // The true argument also finds the shield when it is inactive. The spawned break moves
            // its shards, then is gone within 0.7 s; Unity's == null reports a destroyed object as
            // null.
            var shieldBreak = Object.Instantiate(GameAssets.TileTemplates[0].GetComponentInChildren<EnemyShield>(true)._breakAnimation, Vector3.zero, Quaternion.identity);
            Engine.Step();
            var shard = shieldBreak.shieldShards[0].transform.position;
            Engine.Run(0.2f);
            Assert.NotEqual(shard, shieldBreak.shieldShards[0].transform.position);
            Engine.Run(0.5f);
            Assert.True(shieldBreak == null);
        }
    }
}
