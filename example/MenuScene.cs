// The "menu" scene, built as the editor would lay it out: the player's data, the title and shop
// panels with everything their scripts look up, the transition, music and the volume toggle.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class MenuScene
{
    /// <summary>
    /// The link tags carry ids for the TMPLinkHandler added to the credits label; the visible text
    /// is the part between the tags.
    /// </summary>
    public static readonly string Credits =
        "Art: <link=\"id_1\">game icons</link>, <link=\"id_3\">spinning gems</link>, <link=\"id_4\">backgrounds</link>, <link=\"id_5\">sprites</link>, <link=\"id_7\">tiles</link>, <link=\"id_8\">effects</link>\n" +
        "Code: <link=\"id_2\">helpers</link>\n" +
        "Sound: <link=\"id_6\">music</link>, <link=\"id_9\">effects</link>, <link=\"id_10\">the groove</link>, <link=\"id_11\">8-bit sounds</link>\n" +
        "Font: <link=\"id_12\">Press Start 2P</link>";

    public static void Build()
    {
        // The camera sits at z -10, in front of the sprite objects that Obj places at the origin.
        Obj("Main Camera").Add<Camera>().transform.position = new Vector3(0, 0, -10);
        Obj("ScreenShots").Add<HighResScreenShots>();

        // UserData holds the three user components on one object, and the achievements and the
        // shop are wired to these same stats and inventory instances.
        var data = Obj("UserData");
        var stats = data.Add<UserStats>();
        stats.store = new List<UserStatDefinition>();
        var inventory = data.Add<UserInventory>();
        var achievements = data.Add<UserAchievements>();
        achievements.stats = stats;
        achievements.inventory = inventory;
        // ToList gives each build its own list, while the definitions in it stay the shared
        // GameAssets objects. The Items array below is handed over as is.
        achievements.store = GameAssets.Achievements.ToList();
        var items = Obj("ItemDefinitions").Add<ItemDefinitions>();
        items.items = GameAssets.Items;
        var shop = Obj("Shop").Add<UserShop>();
        shop.stats = stats;
        shop.userInventory = inventory;
        shop.SaleItems = GameAssets.ShopItems.ToList();
        Obj("Purchaser").Add<CompleteProject.Purchaser>();
        var menu = Obj("MenuManager").Add<MenuManager>();
        var debug = Obj("Debug").Add<DebugManager>();
        debug.achievements = achievements;

        var music = Obj("Music");
        var musicSource = music.Add<AudioSource>();
        // SetAudio drives a DoubleAudioSource added beside the plain AudioSource; the plain source
        // is the one passed to the volume toggle.
        var setAudio = music.Add<SetAudio>();
        setAudio.source = music.Add<DoubleAudioSource>();
        setAudio.clip = Clip("title_music");
        setAudio.Set = true;

        var titleBack = Obj("TitleBack");
        // The arcade sprite cycles three frames at speed 0.2 and loops.
        var arcade = SpriteObj(titleBack, "Arcade", "arcade_0").gameObject.Add<AnimTile>();
        arcade.animationFrames = new[] { Sprite("arcade_0"), Sprite("arcade_1"), Sprite("arcade_2") };
        arcade.speed = 0.2f;
        arcade.loop = true;
        arcade.gameObject.Add<ArcadeAnimationHandler>();
        var arcadeAnimator = arcade.gameObject.Add<Animator>();
        // Only the attract state carries the ArcadeAnimSelector behaviour.
        arcadeAnimator.AddState("attract", 2f, "play").behaviours.Add(ScriptableObject.CreateInstance<ArcadeAnimSelector>());
        arcadeAnimator.AddState("play", 2f, "attract");

        // The canvas root is sized to the screen, and every panel below hangs under it.
        var ui = UI("UI", null, true, Screen.width, Screen.height);
        ui.Add<Canvas>();
        var loading = UI("LoadingPanel", ui);
        // LoadingPanel is tagged loadingPanel and is handed both to the shop here and to the menu
        // further down.
        loading.tag = "loadingPanel";
        Label(loading, "Text");
        shop.LoadingPanel = loading;

        var title = UI("TitlePanel", ui);
        var titlePanel = title.Add<TitlePanel>();
        var start = Btn(title, "StartButton", menu.StartGame, "START");
        start.gameObject.Add<CanvasGroup>();

        // Displays and Buttons are built inactive; their CanvasGroups are collected into hiddenUI
        // once both exist.
        var displays = UI("Displays", title, false);
        var slides = UI("Slides", displays).Add<TitleDisplay>();
        slides.slideSpeed = 3f;
        Label(slides.gameObject, "Slide1", "Tap two halves of the same gem");
        Label(slides.gameObject, "Slide2", "Rescue them before the timer runs out");
        Label(slides.gameObject, "Slide3", "Charge your gizmo and tap EQUIP");
        Label(UI("Best", displays).Add<TitleDisplayBest>().gameObject, "Text");
        var charge = UI("Charge", displays).Add<TitleDisplayCharge>();
        charge.inventory = inventory;
        charge.chargeText = Label(charge.gameObject, "Text");
        var status = UI("Status", displays).Add<TitleDisplayStatus>();
        status.statusText = Label(status.gameObject, "Text");
        status.statusImage = Img(status.gameObject, "Battery");
        // Five battery sprites, battery_0 to battery_4, together with the start button, which the
        // status display is also given.
        status.batteryImages = Enumerable.Range(0, 5).Select(i => Sprite("battery_" + i)).ToArray();
        status.startButton = start;

        var buttons = UI("Buttons", title, false);
        Btn(buttons, "ShopButton", () => menu.OpenPanel("shop"), "SHOP");
        Btn(buttons, "ResetButton", debug.ResetAchievements, "RESET ACHIEVEMENTS");
        var creditsPanel = UI("CreditsPanel", buttons, true, 600, 300);
        // Placed at half the screen width and y 300 within Buttons.
        creditsPanel.transform.localPosition = new Vector3(Screen.width / 2f, 300);
        var credits = Label(creditsPanel, "Credits", Credits);
        credits.rectTransform.sizeDelta = new Vector2(600, 120);
        credits.fontSize = 10;
        credits.gameObject.Add<TMPLinkHandler>();

        // The CanvasGroups are added here, on the still inactive Displays and Buttons objects.
        titlePanel.hiddenUI = new[] { displays.Add<CanvasGroup>(), buttons.Add<CanvasGroup>() };
        titlePanel.gameoverPanel = GameoverPanel(title, titlePanel, stats);
        var gameoverAnimation = UI("GameoverAnimation", title, false);
        titlePanel.gameoverAnimation = gameoverAnimation.Add<Animator>();
        // An animation event named ShowGameover at 1; MeltdownPostHandler on the same object is
        // given the title panel.
        titlePanel.gameoverAnimation.AddEvent("main", 1f, "ShowGameover");
        gameoverAnimation.Add<MeltdownPostHandler>().titlePanel = titlePanel;

        // On the UI itself, so the saved setting applies whichever panel the menu opens on.
        VolumeToggle(ui, musicSource);
        // The shop panel is built before either AdHandler call, because each handler reads
        // shopPanel.ledBoard.
        var shopPanel = ShopPanel(ui, menu, shop, inventory, stats, items);
        // Two ad buttons are made: one under Buttons with TimeCheck and one in the shop with
        // ChargeCheck. Both share a single AdConfirmPanel.
        AdHandler(buttons, ui, shop, inventory, shopPanel, false);
        AdHandler(shopPanel.gameObject, ui, shop, inventory, shopPanel, true);

        var transition = UI("Transition", ui);
        var startScene = transition.Add<TransitionStartScene>();
        startScene.animator = UI("Door", transition, false).Add<Animator>();
        startScene.animator.AddState("Main", 1f);

        menu.stats = stats;
        menu.shop = shop;
        menu.achievements = achievements;
        menu.inventory = inventory;
        menu.loadingPanel = loading;
        // Panel order is the title panel first, then the shop panel.
        menu.panels = new MenuPanel[] { titlePanel, shopPanel };
        menu.startScene = startScene;
    }

    private static GameObject GameoverPanel(GameObject title, TitlePanel titlePanel, UserStats stats)
    {
        var panel = UI("GameoverPanel", title, false);
        Label(panel, "ScoreText", "You saved [score] people!");
        Btn(panel, "CloseButton", titlePanel.CloseGameoverPanel, "CLOSE");

        var leaderboard = UI("Leaderboard", panel).Add<LeaderboardManager>();
        var board = leaderboard.gameObject;
        leaderboard.stats = stats;
        leaderboard.entryTemplate = GameAssets.LeaderboardEntryTemplate;
        leaderboard.loginText = Label(UI("Login", board, false), "Text");
        var scroll = UI("Scroll", board);
        scroll.Add<ScrollRect>();
        leaderboard.content = UI("Content", UI("Viewport", scroll));
        // Label returns the text, and its parent, the Loading object, becomes the loading panel.
        leaderboard.loadingPanel = Label(UI("Loading", board, false), "Text", "Loading...").transform.parent.gameObject;

        var group = board.Add<ToggleGroup>();
        Toggle Filter(string name, bool on)
        {
            var toggle = UI(name, board).Add<Toggle>();
            toggle.isOn = on;
            Label(toggle.gameObject, "Label", name);
            toggle.gameObject.Add<ToggleTextColor>().onColor = Color.yellow;
            return toggle;
        }
        leaderboard.todayFilter = Filter("Today", false);
        leaderboard.weeklyFilter = Filter("Week", false);
        leaderboard.allTimeFilter = Filter("AllTime", true);
        leaderboard.friendsToggle = Filter("Friends", false);
        // Only the three time filters join the group, so one of them is on at a time, starting
        // with AllTime. Friends is left out of the group and has its own listener.
        foreach (var filter in new[] { leaderboard.todayFilter, leaderboard.weeklyFilter, leaderboard.allTimeFilter })
        {
            filter.group = group;
            filter.onValueChanged.AddListener(leaderboard.OnToggleChanged);
        }
        leaderboard.friendsToggle.onValueChanged.AddListener(leaderboard.OnToggleChangedFriends);
        return panel;
    }

    private static ShopPanel ShopPanel(GameObject ui, MenuManager menu, UserShop shop, UserInventory inventory, UserStats stats, ItemDefinitions items)
    {
        // The shop panel starts inactive, and its ToggleGroup sits on the panel object itself.
        var panel = UI("ShopPanel", ui, false);
        var shopPanel = panel.Add<ShopPanel>();
        panel.Add<ToggleGroup>();
        shopPanel.shop = shop;
        shopPanel.inventory = inventory;
        shopPanel.stats = stats;
        shopPanel.itemDefinitions = items;
        shopPanel.shopItemTemplate = GameAssets.ShopItemTemplate;
        shopPanel.shopItemHeaderTemplate = GameAssets.ShopHeaderTemplate;
        Btn(panel, "BackButton", () => menu.OpenPanel("title"), "BACK");

        var scroll = UI("Scroll View", panel);
        shopPanel.shopContent = UI("Content", UI("Viewport", scroll));
        shopPanel.shopContent.Add<VerticalLayoutGroup>();
        shopPanel.shopContent.Add<ContentSizeFitter>();
        UI("Scrollbar Vertical", scroll).Add<Scrollbar>();
        // The Restore row reuses ShopItemParts, so it has the same child names as the shop item
        // template.
        GameAssets.ShopItemParts(UI("Restore", panel).Add<ShopUIBinding>().gameObject);
        shopPanel.savedText = Label(panel, "SavedText");

        var confirm = UI("ConfirmPanel", panel, false);
        confirm.Add<CanvasGroup>();
        shopPanel.confirmPanel = confirm.Add<ShopUIPurchase>();
        var confirmFrame = UI("Panel", confirm);
        Img(UI("Frame", confirmFrame), "ItemImage");
        Label(confirmFrame, "Text", "Buy this item?");
        Btn(confirmFrame, "ConfirmButton", shopPanel.ConfirmPurchase, "BUY");
        Btn(confirmFrame, "CancelButton", shopPanel.CancelPurchase, "CANCEL");
        var funds = UI("InsufficientFundsPanel", panel, false);
        funds.Add<CanvasGroup>();
        Label(funds, "Text", "Not enough coins");
        Btn(funds, "OkButton", shopPanel.RedirectToIAP, "OK");
        shopPanel.insufficientFundsPanel = funds;

        var led = UI("LedBoard", panel, true, 440, 40).Add<Text>();
        led.fontSize = 20;
        // One LedBoard is shared by the shop panel and the shop, and later by the ad handlers.
        shopPanel.ledBoard = shop.ledBoard = led.gameObject.Add<LedBoard>();

        var equipment = UI("Equipment", panel);
        TMP_Dropdown Dropdown(string name, UnityEngine.Events.UnityAction<int> changed)
        {
            var dropdown = UI(name, equipment).Add<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(changed);
            return dropdown;
        }
        // The dropdowns sit at UI/ShopPanel/Equipment/Primary, Addon1 and Addon2, which the host's
        // select command addresses by option index.
        shopPanel.equipDropdown = Dropdown("Primary", shopPanel.OnEquipPrimaryChanged);
        shopPanel.cons1Dropdown = Dropdown("Addon1", shopPanel.OnConsumable1Changed);
        shopPanel.cons2Dropdown = Dropdown("Addon2", shopPanel.OnConsumable2Changed);
        shopPanel.equipCharge = Label(equipment, "Charge");
        return shopPanel;
    }

    private static void AdHandler(GameObject parent, GameObject ui, UserShop shop, UserInventory inventory, ShopPanel shopPanel, bool chargeCheck)
    {
        // The button gets no onClick at creation; the listener is added once the handler exists,
        // so the lambda can capture it and pass ShowConfirm as an int.
        var ad = Btn(parent, "AdButton", null, "WATCH AN AD");
        var handler = ad.gameObject.Add<AdHandler>();
        ad.onClick.AddListener(() => handler.ShowRewardedVideo((int)AdvertisementOptions.ShowConfirm));
        Img(ad.gameObject, "Image");
        Img(ad.gameObject, "OffImage", false);
        handler.userShop = shop;
        handler.userInventory = inventory;
        handler.rewardDefinitions = GameAssets.Gifts;
        handler.shopUI = shopPanel;
        handler.ledBoard = shopPanel.ledBoard;
        // ChargeCheck and TimeCheck are always opposite: the shop's handler checks charge and the
        // one under Buttons checks time.
        handler.ChargeCheck = chargeCheck;
        handler.TimeCheck = !chargeCheck;

        // The confirm panel is made once under the UI root: the first call creates it, and the
        // second finds it by name and reuses it. Its CloseButton is therefore bound to the first
        // handler only, and WatchButton gets no listener here.
        var confirm = ui.transform.Find("AdConfirmPanel")?.gameObject;
        if (confirm == null)
        {
            confirm = UI("AdConfirmPanel", ui, false);
            confirm.Add<CanvasGroup>();
            var frame = UI("Panel", confirm);
            Img(UI("Frame", frame), "ItemImage");
            Label(frame, "Text");
            Btn(frame, "WatchButton", null, "WATCH");
            Btn(frame, "CloseButton", handler.CloseAdConfirm, "CLOSE");
        }
        handler.confirmPanel = confirm;
    }
}
