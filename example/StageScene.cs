// The "stage" scene, built as the editor would lay it out: the StageManager with its data,
// templates, gadgets and animations, the timer, the equip bar and overlay, and the pause menu.
using System.Collections.Generic;
using System.Linq;
using AdvancedPixelCamera2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class StageScene
{
    /// <summary>
    /// Builds the whole stage scene in one pass. It reads the GameAssets lists, so the stage assets
    /// must already be made, or the ToList calls throw on null.
    /// </summary>
    public static void Build()
    {
        // The name "Main Camera" is what the stub's Camera.main looks up. An orthographic size of
        // 8 shows 16 units of height, which is 0.02 units per pixel on a 800 px tall screen.
        var camera = Obj("Main Camera");
        camera.Add<Camera>().orthographicSize = 8f;
        camera.Add<PixelPerfectCamera>();
        camera.transform.position = new Vector3(0, 0, -10);
        var stage = Obj("StageManager").Add<StageManager>();
        Obj("ScreenShots").Add<HighResScreenShots>();

        // Stats, inventory, achievements and item definitions all sit on one UserData object. The
        // achievements are given the same stats and inventory instances that the stage holds.
        var data = Obj("UserData");
        stage.UserData = data.Add<UserStats>();
        stage.UserData.store = new List<UserStatDefinition>();
        stage.Inventory = data.Add<UserInventory>();
        stage.AchievementData = data.Add<UserAchievements>();
        stage.AchievementData.stats = stage.UserData;
        stage.AchievementData.inventory = stage.Inventory;
        stage.AchievementData.store = GameAssets.Achievements.ToList();
        stage.ItemDefinitions = data.Add<ItemDefinitions>();
        stage.ItemDefinitions.items = GameAssets.Items;
        Obj("Pool");
        Obj("Animations");

        // The board is 6 × 6, so it has 36 cells.
        stage.rows = 6;
        stage.columns = 6;
        // ToList gives the stage its own lists, but they hold the same template objects as
        // GameAssets.
        stage.Templates = GameAssets.TileTemplates.ToList();
        stage.EquipAddons = GameAssets.AddonLinks.ToList();
        stage.Gadgets = GameAssets.Gadgets.ToList();
        stage.DeathAnimations = GameAssets.DeathAnimations.ToList();
        stage.roundBonusTemplate = GameAssets.RoundBonusTemplate;
        stage.BgAudio = Audio("BgAudio");
        stage.Sfx = Audio("Sfx");
        stage.ShieldHitSfx = Clip("shield_hit");
        stage.RoundCompleteSfx = Clip("round_complete");
        stage.PowerupSfx = Clip("powerup");
        stage.GameoverBg = Clip("gameover_music");
        // SetAudio is pointed at the stage's background DoubleAudioSource and given the
        // stage_music clip.
        var music = stage.BgAudio.gameObject.Add<SetAudio>();
        music.source = stage.BgAudio;
        music.clip = Clip("stage_music");
        music.Set = true;

        // The single 1-second "main" state becomes the opening animator's default state.
        var opening = Obj("Opening", null, false).Add<Animator>();
        opening.AddState("main", 1f);
        stage.OpeningScene = opening;
        var timer = Obj("Timer");
        timer.Add<MeshRenderer>();
        timer.Add<TextMeshPro>();
        stage.timer = timer.Add<StageTimer>();

        var background = SpriteObj(null, "Background", "stage_background");
        background.gameObject.Add<Scroller>().scrollSpeed = 0.5f;
        background.gameObject.Add<PixelSnap>();
        var exit = Obj("ExitDoor");
        exit.Add<MeshRenderer>();
        var door = exit.Add<DoorControl>();
        door.openMaterial = new Material { name = "door_open" };
        door.closedMaterial = new Material { name = "door_closed" };
        var floor = Obj("Floor");
        floor.Add<MeshRenderer>();
        floor.Add<StageTile>().TileType = StageTileType.Left;
        SpriteObj(null, "Fan", "fan").gameObject.Add<Rotate>().Increment = 5f;
        var warning = Obj("Warning");
        warning.Add<MeshRenderer>();
        warning.Add<MeshFlash>().flashDelay = 0.5f;
        SpriteObj(null, "Siren", "siren").gameObject.Add<SpriteFlash>().flashRate = 0.5f;

        var overlay = SpriteObj(null, "PowerupOverlay", "overlay");
        // The overlay starts fully transparent, with alpha 0.
        overlay.color = new Color(1, 1, 1, 0);
        stage.powerupOverlay = overlay.gameObject.Add<PowerupOverlay>();
        SpriteObj(overlay.gameObject, "PowerupCursor", "cursor", false);
        stage.PowerupIndicator = Obj("PowerupIndicator").Add<Animator>();
        stage.PowerupIndicator.AddState("idle", 1f);

        var ui = UI("UI", null, true, Screen.width, Screen.height);
        ui.Add<Canvas>();
        // The fade image starts black and fully transparent.
        Img(ui, "Fade").color = new Color(0, 0, 0, 0);
        var equip = UI("Equip", ui);
        stage.equipParent = equip;
        var cells = UI("EquipCharge", equip);
        // The equip bar has 30 charge cells, the same count as the powerup animation's cells
        // below.
        for (var i = 0; i < 30; i++) Img(cells, "Cell" + i, false);
        UI("ChargeActive", equip).Add<RawImage>().gameObject.Add<RainbowCharge>();
        var bolts = UI("BoltParent", equip, false);
        for (var i = 0; i < 3; i++) Img(bolts, "Bolt" + i);
        Img(equip, "EquipColor");
        var glow = Img(equip, "Glow").gameObject.Add<ImageColorLerp>();
        glow.duration = 1f;
        glow.startColor = Color.blue;
        glow.endColor = Color.cyan;
        var ready = UI("ReadyText", equip).Add<Text>();
        ready.text = "EQUIP!";
        ready.gameObject.Add<TextFlash>().flashDelay = 0.4f;

        var powerup = UI("PowerupAnimation", ui, false);
        var animation = powerup.Add<PowerupAnimation>();
        // ModifyChargeBar is sent at 0.3 of the 1-second "main" state, which is 0.3 s.
        powerup.Add<Animator>().AddEvent("main", 0.3f, "ModifyChargeBar");
        animation.chargeCellsParent = UI("Cells", powerup);
        for (var i = 0; i < 30; i++) Img(animation.chargeCellsParent, "Cell" + i);
        animation.rainbowCharge = UI("Rainbow", powerup).Add<RawImage>().gameObject.Add<RainbowCharge>();
        animation.readyText = Label(powerup, "ReadyText", "POWER UP!");
        stage.PowerupAnimation = animation;

        // GetComponent returns the first AudioSource on each object, which is the one Audio added
        // before DoubleAudioSource.
        VolumeToggle(ui, stage.BgAudio.GetComponent<AudioSource>(), stage.Sfx.GetComponent<AudioSource>());
        Btn(ui, "PauseButton", stage.Pause, "PAUSE");
        Btn(ui, "EquipButton", stage.ToggleGadgetEquip, "EQUIP");
        var pause = UI("PausePanel", ui, false);
        stage.pausePanel = pause;
        Label(pause, "Text", "PAUSED");
        Btn(pause, "ResumeButton", stage.UnPause, "RESUME");
        Btn(pause, "EndGameButton", stage.EndGameConfirm, "END GAME");
        // NEW GAME and QUIT go straight to SwitchState with the StageState value cast to int.
        // RESUME and END GAME call the stage's own methods.
        Btn(pause, "NewGameButton", () => stage.SwitchState((int)StageState.NewGame), "NEW GAME");
        // The end-game confirmation is a child of the pause panel.
        var confirm = UI("ExitConfirm", pause, false);
        Label(confirm, "Text", "Really end the game?");
        Btn(confirm, "QuitButton", () => stage.SwitchState((int)StageState.Quit), "QUIT");
        Btn(confirm, "CancelButton", stage.CancelEndGameConfirm, "CANCEL");

        var transition = UI("Transition", ui);
        var startScene = transition.Add<TransitionStartScene>();
        startScene.animator = UI("Door", transition, false).Add<Animator>();
        // The door's state is named "Main", with a capital M, unlike the "main" states used
        // elsewhere.
        startScene.animator.AddState("Main", 1f);
    }

    /// <summary>
    /// The AudioSource is added before DoubleAudioSource, so its Awake finds one source and adds
    /// only a second one.
    /// </summary>
    private static DoubleAudioSource Audio(string name)
    {
        var go = Obj(name);
        go.Add<AudioSource>();
        return go.Add<DoubleAudioSource>();
    }
}
