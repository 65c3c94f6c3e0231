/*
 * Checks the title shop: headers and folding, coin purchases and the criteria they unlock, the
 * equipment dropdowns saved to PlayerPrefs, store purchases while purchasing is unavailable, ads
 * and their rewards, the LED board, and item locks. Buy clicks an item's purchase button and then
 * the confirm button, and returns the confirm click's answer. LedText samples the board frame by
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : GameTest
    {
        private static UserShop Shop { get { return Object.FindObjectOfType<UserShop>(); } }
        private static UserInventory Inventory { get { return Object.FindObjectOfType<UserInventory>(); } }

        private static void OpenShop()
        {
            Do("click UI/TitlePanel/Buttons/ShopButton");
            Engine.Run(0.2f);
        }

        private static ShopUIBinding Item(string name)
        {
            // The true argument includes folded, inactive items. Single throws unless exactly one
            // item has the name.
            return Object.FindObjectOfType<ShopPanel>().shopContent.GetComponentsInChildren<ShopUIBinding>(true).Single(b => b.ShopItem.Name == name);
        }

        private static string Buy(string name)
        {
            // The purchase click itself must be accepted; a refusal, if any, comes from the
            // confirm click.
            Assert.Equal("", Do("click " + Host.PathOf(Item(name).transform) + "/PurchaseButton"));
            Engine.Run(0.5f);
            return Do("click UI/ShopPanel/ConfirmPanel/Panel/ConfirmButton");
        }

        /// <summary>What the LED board shows over the next seconds, a frame of text at a time.</summary>
        private static string LedText(float seconds)
        {
            // Runs seconds × 60 frames, keeping each text that differs from the previous one; 4 s
            // gives 240 frames. The kept texts are joined with "|".
            var led = Host.Find("UI/ShopPanel/LedBoard").GetComponent<Text>();
            var frames = new List<string>();
            for (var i = 0; i < (int)(seconds * 60); i++)
            {
                Engine.Step();
                if (frames.LastOrDefault() != led.text) frames.Add(led.text);
            }
            return string.Join("|", frames);
        }

        [Fact]
        public void TheShopListsHeadersAndItemsFoldsAndBuysForCoinsUnlockingWhatNowQualifies()
        {
            OpenShop();
            var screen = Do("show");
            foreach (var header in new[] { "Gizmos", "Addons", "Extras" }) Assert.Contains("/ItemName: " + header, screen);
            Assert.Contains("/Lock/Text: Rescue 10 people", screen);
            Assert.Contains("/GizmoStats/Range: Range  ---", screen);
            Assert.Contains("SavedText: 000000", screen);

            // The first header's toggle folds its group, which holds Area, and a second click
            // unfolds it.
            Assert.Equal("", Do("click UI/ShopPanel/Scroll View/Viewport/Content/ShopHeader(Clone)[0]/Toggle"));
            Assert.False(Item("Area").gameObject.activeSelf);
            Do("click UI/ShopPanel/Scroll View/Viewport/Content/ShopHeader(Clone)[0]/Toggle");
            Assert.True(Item("Area").gameObject.activeSelf);

            // Eleven people saved clears the "Rescue 10 people" lock. Buying then leaves 9000
            // coins, turns on unlimited mode, and the revalidation makes Area available with one
            // in stock.
            Object.FindObjectOfType<UserStats>().SetStat(UserStatId.people_saved, UserStatScope.total, 11);
            Buy("30 Minutes");
            Assert.Equal(9000, Inventory.currency);
            Assert.True(CommonData.UnlimitedMode);
            Assert.True(Item("Area").ShopItem.IsAvailable);
            Assert.Equal(1, Inventory.GetStockLevel(ItemId.equip_area));
            Engine.Run(0.5f);
            Assert.False(Host.Find(Host.PathOf(Item("Area").transform) + "/Lock").activeSelf);
        }

        [Fact]
        public void ACoinItemBeyondTheCoinsOpensTheNotEnoughCoinsPanelAndTakesNothing()
        {
            // 300 coins are too few for this item: the purchase is refused, and neither coins nor
            // mode change.
            Inventory.currency = 300;
            OpenShop();
            Assert.Contains("refused", Buy("30 Minutes"));
            Assert.True(Host.Find("UI/ShopPanel/InsufficientFundsPanel").activeSelf);
            Assert.Equal(300, Inventory.currency);
            Assert.False(CommonData.UnlimitedMode);
        }

        [Fact]
        public void TheEquipmentDropdownsListOwnedGearSaveTheChoiceAndTheNextStagePlaysWithIt()
        {
            Inventory.SetStockLevel(ItemId.equip_cross, 1);
            Inventory.SetStockLevel(ItemId.addon_jammer, 1);
            Inventory.SetStockLevel(ItemId.addon_slow_time, 1);
            OpenShop();
            var primary = Find<TMP_Dropdown>("UI/ShopPanel/Equipment/Primary");
            // The primary dropdown lists exactly these three, named by their option images.
            Assert.Equal(new[] { "empty", "equip_scanner", "equip_cross" }, primary.options.Select(o => o.image.name));

            // Primary index 2 is the cross. Addon1 index 1 saves slow time to equip_cons1, which
            // then leaves Addon2 offering only None and the jammer.
            Do("select UI/ShopPanel/Equipment/Primary 2");
            Do("select UI/ShopPanel/Equipment/Addon1 1");
            var second = Find<TMP_Dropdown>("UI/ShopPanel/Equipment/Addon2");
            Assert.Equal(new[] { "None", "addon_jammer" }, second.options.Select(o => string.IsNullOrEmpty(o.text) ? o.image.name : o.text));
            Do("select UI/ShopPanel/Equipment/Addon2 1");
            Assert.Equal((int)ItemId.equip_cross, PlayerPrefs.GetInt("equip_primary"));
            Assert.Equal((int)ItemId.addon_slow_time, PlayerPrefs.GetInt("equip_cons1"));
            Assert.Equal((int)ItemId.addon_jammer, PlayerPrefs.GetInt("equip_cons2"));

            Do("click UI/ShopPanel/BackButton");
            StartStage();
            IGadget gadget = Object.FindObjectOfType<BaseGadget>();
            Assert.IsType<CrossGadget>(gadget);
            Assert.Equal(AddonType.SlowTime | AddonType.Jammer, gadget.AddonFlags);
        }

        [Fact]
        public void TheStoreAnswersUnpaidRestoresNothingAndOnlyACompletedPurchaseUnlocks()
        {
            Assert.Equal(2, Log.Count(l => l == "OnInitialized: PASS"));
            Assert.True(Shop.CanPurchaseItem("iap_product_unlock_gizmos"));
            OpenShop();

            Buy("All Gizmos");
            Assert.False(Host.Find("UI/LoadingPanel").activeSelf);
            // Only the first 22 characters are sought, since each board frame shows a 22-character
            // window of the message.
            Assert.Contains("UNABLE TO COMPLETE PURCHASE - PURCHASING IS CURRENTLY UNAVAILABLE".Substring(0, 22), LedText(4f));
            Assert.False(CommonData.UnlockGizmos);

            Do("click UI/ShopPanel/Restore/PurchaseButton");
            Engine.Run(0.2f);
            Assert.False(Host.Find("UI/LoadingPanel").activeSelf);
            Assert.Equal("Restoration Complete", Find<TextMeshProUGUI>("UI/LoadingPanel/Text").text);
            Assert.False(CommonData.UnlockGizmos);

            // A completed purchase passed straight to the shop unlocks its content.
            Shop.ProcessPurchase(new PurchaseEventArgs(new Product("iap_product_unlock_gizmos")));
            Assert.True(CommonData.UnlockGizmos);
            Assert.True(Inventory.GetStockLevel(ItemId.equip_quantum) > 0);
            Shop.ProcessPurchase(new PurchaseEventArgs(new Product("iap_product_unlimited_time")));
            Assert.True(CommonData.UnlimitedTimeUnlock);
        }

        [Fact]
        public void AfterAGameAnUnpaidPurchaseClosesTheNewMenusLoadingPanelAndTellsWhy()
        {
            // The game ends after 0.2 s, and the later purchase happens in the new menu.
            StartStage().timer.Seconds = 0.2f;
            RunUntil(() => Engine.CurrentScene == "menu" && Engine.FrameCount > 0);
            Engine.Run(0.5f);

            Buy("All Gizmos");
            Assert.False(Host.Find("UI/LoadingPanel").activeSelf);
            Assert.Contains("UNABLE TO COMPLETE PURCHASE - PURCHASING IS CURRENTLY UNAVAILABLE".Substring(0, 22), LedText(4f));
        }

        [Fact]
        public void TheAdButtonFlashesWhileALimitAppliesAndWatchingGiftsTheReward()
        {
            Engine.Run(1f);
            Assert.True(Find<Button>("UI/TitlePanel/Buttons/AdButton").interactable);
            // Ten minutes of unlimited time turn the ad button off.
            CommonData.SetUnlimitedTime(10);
            Engine.Step();
            Assert.False(Find<Button>("UI/TitlePanel/Buttons/AdButton").interactable);
            Assert.True(Host.Find("UI/TitlePanel/Buttons/AdButton/OffImage").activeSelf);

            OpenShop();
            Engine.Run(1f);
            Do("click UI/ShopPanel/AdButton");
            Engine.Run(0.5f);
            // The offer text decides which reward to check: 500 coins, a start charge of 100, or
            // more unlimited time.
            var offer = Find<TextMeshProUGUI>("UI/AdConfirmPanel/Panel/Text").text;
            Assert.StartsWith("Watch the advertisement for ", offer);
            var coins = Inventory.currency;
            var minutes = CommonData.UnlimitedTime;
            Do("click UI/AdConfirmPanel/Panel/WatchButton");
            Assert.Contains("THANK YOU FOR WATCHING", LedText(5f).Replace("|", ""));
            Assert.False(Host.Find("UI/AdConfirmPanel").activeSelf);
            if (offer.Contains("coins")) Assert.Equal(coins + 500, Inventory.currency);
            else if (offer.Contains("start charge")) Assert.Equal(100, Inventory.GetStockLevel(ItemId.start_charge));
            else Assert.True(CommonData.UnlimitedTime > minutes);

            // With the start charge full, the shop's ad button turns off as well.
            Inventory.SetStockLevel(ItemId.start_charge, 100);
            Engine.Step();
            Assert.False(Find<Button>("UI/ShopPanel/AdButton").interactable);
            Assert.True(Host.Find("UI/ShopPanel/AdButton/OffImage").activeSelf);
        }

        [Fact]
        public void TheLedBoardScrollsItsMessagesInTurn()
        {
            OpenShop();
            var led = Object.FindObjectOfType<LedBoard>();
            led.SetText("hello");
            led.QueueText("world");
            var shown = LedText(6f);
            // Seventeen spaces plus HELLO make 22 characters, one window of the board. The text
            // enters from the right, and the queued text follows after a gap.
            Assert.Contains("                 HELLO", shown);
            Assert.Contains("HELLO       WORLD", shown);
            Assert.False(led.HasText());
        }

        [Fact]
        public void AnItemUnlocksByItsCriteriaOrByStockAndADynamicLockRelocksEachSession()
        {
            OpenShop();
            Assert.False(Item("Cross").ShopItem.IsAvailable);
            Inventory.SetStockLevel(ItemId.equip_cross, 1);
            Shop.ValidateStoreItems();
            Assert.True(Item("Cross").ShopItem.IsAvailable);

            // Availability is saved under the item's key. Initialise restores it after the flag is
            // cleared, unless DynamicLock is set, in which case it locks the item again.
            var saved = Item("Cross").ShopItem;
            Assert.Equal(1, PlayerPrefs.GetInt("shop_shop_equip_cross:available"));
            saved.IsAvailable = false;
            saved.Initialise(Object.FindObjectOfType<UserStats>(), Inventory);
            Assert.True(saved.IsAvailable);
            saved.DynamicLock = true;
            saved.Initialise(Object.FindObjectOfType<UserStats>(), Inventory);
            Assert.False(saved.IsAvailable);
        }
    }
}
