// The stage's prefabs: tile templates for every spawn chance, the gadgets, the death animations,
// the round bonus and the door transition resource.
using System.Collections.Generic;
using System.Linq;
using Assets.Script.Stage.Gadgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static partial class GameAssets
{
    /// <summary>
    /// Filled when the template below runs: one SwapTile per gem, seven in all, with the
    /// SpawnChance values that StageScene copies into the stage.
    /// </summary>
    public static List<SwapTile> TileTemplates;
    public static List<BaseGadget> Gadgets;
    public static List<DeathAnimBase> DeathAnimations;
    public static RoundBonus RoundBonusTemplate;

    /// <summary>
    /// The stage's prefabs are made inside one Template callback, so the four lists and
    /// RoundBonusTemplate stay null until that callback has run; StageScene.Build calls ToList on
    /// them and would throw on null.
    /// </summary>
    private static void MakeStageAssets()
    {
        Template(() =>
        {
            // One CompleteTile and one ShieldBreak are shared by all seven tile templates, because
            // every Tile call below gets the same two objects.
            var completed = Completed();
            var shieldBreak = ShieldBreak();
            // The coin bonus is worth 50 coins. BonusParts takes its sprite from the object's
            // name, so this one shows the sprite "BonusCoins".
            var coins = Obj("BonusCoins").Add<BonusCoins>();
            coins.Coins = 50;
            BonusParts(coins);
            // The stat bonus adds 2 to people_saved at round scope. Its own sprite field is
            // "bonus_people", while BonusParts gives its renderer the sprite "BonusStat".
            var stat = Obj("BonusStat").Add<BonusStat>();
            stat.id = UserStatId.people_saved;
            stat.scope = UserStatScope.round;
            stat.amount = 2;
            stat.sprite = Sprite("bonus_people");
            BonusParts(stat);

            // The first three gems have spawn chance 0 and no bonus. Topaz (1) and diamond (3)
            // carry the coin bonus, and amethyst (2) and onyx (4) carry the stat bonus.
            TileTemplates = new List<SwapTile>
            {
                Tile("ruby", 0, completed, shieldBreak, null),
                Tile("emerald", 0, completed, shieldBreak, null),
                Tile("sapphire", 0, completed, shieldBreak, null),
                Tile("topaz", 1, completed, shieldBreak, coins),
                Tile("amethyst", 2, completed, shieldBreak, stat),
                Tile("diamond", 3, completed, shieldBreak, coins),
                Tile("onyx", 4, completed, shieldBreak, stat),
            };

            // Each entry pairs a gadget type with its ItemId, and StandardGadget takes
            // ItemId.empty. The setup lambdas add the sprite that type needs; time snatch and
            // smasher get none.
            Gadgets = new List<BaseGadget>
            {
                Gadget<StandardGadget>(ItemId.empty),
                Gadget<ScannerGadget>(ItemId.equip_scanner, g => g.selectorSprite = Sprite("scanner_selector")),
                Gadget<AreaGadget>(ItemId.equip_area, g => g.selectorSprite = Sprite("area_selector")),
                Gadget<CrossGadget>(ItemId.equip_cross, g => g.selectorSprite = Sprite("cross_selector")),
                Gadget<MagnetGadget>(ItemId.equip_magnet, g => g.waveSprite = Sprite("magnet_wave")),
                Gadget<QuantumGadget>(ItemId.equip_quantum, g => g.selectorSprite = Sprite("quantum_selector")),
                Gadget<TimeSnatchGadget>(ItemId.equip_time_snatch),
                Gadget<SmasherGadget>(ItemId.equip_smasher),
            };

            // Character_Death is the animator's only state and the first one added, so it is the
            // default. It lasts 0.5 s.
            var character = Obj("CharacterDeath").Add<Animator>();
            character.AddState("Character_Death", 0.5f);
            SpriteObj(character.gameObject, "test_head", "head");
            SpriteObj(character.gameObject, "Lightning_head1", "lightning");
            var electrocution = Obj("ElectrocutionAnim").Add<ElectrocutionAnim>();
            electrocution.characterAnimationTemplate = character;
            electrocution.headCharacterSprite = Sprite("fried_head");
            electrocution.bodyCharacterSprite = Sprite("fried_body");
            // AddEvent creates the "main" state with the default 1 s length, and as the first
            // state it plays on its own. Frying starts at 0.2 s, ends at 0.8 s, and SelfDestruct
            // is called at 1 s.
            var fry = electrocution.gameObject.Add<Animator>();
            fry.AddEvent("main", 0.2f, "StartCharacterFry");
            fry.AddEvent("main", 0.8f, "EndCharacterFry");
            fry.AddEvent("main", 1f, "SelfDestruct");
            var meltdown = Obj("MeltdownAnim").Add<MeltdownAnim>();
            meltdown.gameObject.Add<Animator>().AddEvent("main", 1f, "SelfDestruct");
            DeathAnimations = new List<DeathAnimBase> { electrocution, meltdown };

            RoundBonusTemplate = Obj("RoundBonus").Add<RoundBonus>();
            Obj("Text", RoundBonusTemplate.gameObject).Add<TextMeshPro>();
            Obj("Shadow", RoundBonusTemplate.gameObject, false).Add<TextMeshPro>();
            // The round bonus removes itself when its 1-second "main" state reaches its end.
            RoundBonusTemplate.gameObject.Add<Animator>().AddEvent("main", 1f, "SelfDestruct");

            // The door covers the whole screen and each half covers half the width. On an 800 ×
            // 600 screen, each door half is 400 × 600.
            var door = UI("TransitionDoor", null, true, Screen.width, Screen.height).Add<TransitionDoorUI>();
            foreach (var side in new[] { "DoorLeft", "DoorRight" })
                Img(door.gameObject, side).rectTransform.sizeDelta = new Vector2(Screen.width / 2f, Screen.height);
            // Stored under this path so the transition can be fetched by name from
            // Engine.Resources.
            Engine.Resources["UI/Prefabs/Transitions/TransitionDoor"] = door.gameObject;
            return 0;
        });
    }

    private static CompleteTile Completed()
    {
        var completed = Obj("Completed").Add<CompleteTile>();
        completed.gameObject.Add<SpriteRenderer>().sprite = Sprite("sparkle");
        return completed;
    }

    private static ShieldBreak ShieldBreak()
    {
        var shieldBreak = Obj("ShieldBreak").Add<ShieldBreak>();
        // Makes four children, Shard0 to Shard3, all using the "shard" sprite, and keeps their
        // GameObjects as the shard array.
        shieldBreak.shieldShards = Enumerable.Range(0, 4).Select(i => SpriteObj(shieldBreak.gameObject, "Shard" + i, "shard").gameObject).ToArray();
        shieldBreak.duration = 0.5f;
        shieldBreak.speed = 3f;
        shieldBreak.flashRate = 0.1f;
        return shieldBreak;
    }

    /// <summary>
    /// Uses bonus.name, which is the name of the bonus's GameObject, as the sprite name. It also
    /// adds a child Text for the bonus's label.
    /// </summary>
    private static void BonusParts(BonusTile bonus)
    {
        bonus.gameObject.Add<SpriteRenderer>().sprite = Sprite(bonus.name);
        Obj("Text", bonus.gameObject).Add<TextMeshPro>();
    }

    /// <summary>
    /// Every template scores 1 point and uses its id as its description. The BoxCollider2D keeps
    /// its default 1 × 1 size, which the tile's 0.9 scale shrinks to 0.9 × 0.9 units.
    /// </summary>
    private static SwapTile Tile(string id, int spawnChance, CompleteTile completed, ShieldBreak shieldBreak, BonusTile bonus)
    {
        var tile = Obj("Tile_" + id).Add<SwapTile>();
        tile.Id = id;
        tile.Description = id;
        tile.Points = 1;
        tile.SpawnChance = spawnChance;
        tile.Completed = completed;
        tile.Bonus = bonus;
        tile.Parts = new List<GameObject> { Part(id, "head"), Part(id, "body") };
        tile.transform.localScale = new Vector3(0.9f, 0.9f, 1);
        tile.gameObject.Add<BoxCollider2D>();
        // The selection marker and the glow start disabled.
        SpriteObj(tile.gameObject, "Selected", "selected").enabled = false;
        SpriteObj(tile.gameObject, "Effect", "glow").enabled = false;
        // The shield starts on the shield_2 sprite, and its three images are held in order 0 to 2.
        var shield = SpriteObj(tile.gameObject, "Shield", "shield_2", false).gameObject.Add<EnemyShield>();
        shield._shieldImages = new[] { Sprite("shield_0"), Sprite("shield_1"), Sprite("shield_2") };
        shield._breakAnimation = shieldBreak;
        SpriteObj(tile.gameObject, "Swapper", "swapper", false).gameObject.Add<EnemySwapper>();
        return tile;
    }

    /// <summary>
    /// For example, Part("ruby", "head") makes an object named ruby_head that loops between
    /// ruby_head_0 and ruby_head_1. It has no parent, and the tile reaches it only through its
    /// Parts list.
    /// </summary>
    private static GameObject Part(string id, string part)
    {
        var renderer = SpriteObj(null, id + "_" + part, id + "_" + part + "_0");
        var anim = renderer.gameObject.Add<AnimTile>();
        anim.animationFrames = new[] { Sprite(id + "_" + part + "_0"), Sprite(id + "_" + part + "_1") };
        anim.speed = 0.25f;
        anim.loop = true;
        anim.jitter = true;
        return renderer.gameObject;
    }

    /// <summary>
    /// The object is named after the gadget type, for example "ScannerGadget". Setup runs last, so
    /// it can override the shared match and mismatch clips.
    /// </summary>
    private static T Gadget<T>(ItemId id, System.Action<T> setup = null) where T : BaseGadget
    {
        var gadget = Obj(typeof(T).Name).Add<T>();
        gadget.id = id;
        gadget.matchSfx = Clip("match");
        gadget.mismatchSfx = Clip("mismatch");
        setup?.Invoke(gadget);
        return gadget;
    }
}
