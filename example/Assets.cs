// The data assets both scenes share, made once per run as Unity keeps loaded assets: items,
// shop items, achievements, gifts, addon links and the UI templates.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static partial class GameAssets
{
    /// <summary>
    /// Each of these fields is reassigned on every Make call, so anything that copied a reference
    /// earlier keeps the older object.
    /// </summary>
    public static Item[] Items;
    public static List<UserShopItemDefinition> ShopItems;
    public static List<UserAchievementDefinition> Achievements;
    public static GiftItemDefinition[] Gifts;
    public static List<ItemAddonEquipLink> AddonLinks;
    public static ShopUIBinding ShopItemTemplate;
    public static ShopUIHeader ShopHeaderTemplate;
    public static LeaderboardEntry LeaderboardEntryTemplate;

    /// <summary>
    /// Fixed map from addon item ids to their AddonType. Make builds one ItemAddonEquipLink per
    /// entry, so adding an addon here also adds its link. Unlike the fields above, it is built once
    /// and never replaced.
    /// </summary>
    public static readonly Dictionary<ItemId, AddonType> AddonTypes = new Dictionary<ItemId, AddonType>
    {
        { ItemId.addon_slow_time, AddonType.SlowTime },
        { ItemId.addon_random_clear, AddonType.RandomClear },
        { ItemId.addon_smasher, AddonType.Smasher },
        { ItemId.addon_charge_duration, AddonType.ChargeDuration },
        { ItemId.addon_charge_speed, AddonType.ChargeSpeed },
        { ItemId.addon_jammer, AddonType.Jammer },
    };

    /// <summary>Makes every shared asset afresh.</summary>
    public static void Make()
    {
        // Walks every ItemId value except invalid and makes an Item asset named after it. The
        // display name swaps underscores for spaces, so addon_slow_time becomes "addon slow time",
        // and the sprite takes the raw id as its name. Only start_charge is marked consumable.
        Items = Enum.GetValues(typeof(ItemId)).Cast<ItemId>().Where(id => id != ItemId.invalid)
            .Select(id => Asset<Item>(id.ToString(), i =>
            {
                i.Id = id;
                i.Name = id.ToString().Replace('_', ' ');
                i.Image = Sprite(id.ToString());
                i.IsConsumable = id == ItemId.start_charge;
            })).ToArray();

        // Equip and Addon ids take a shop_ prefix, so equip_area becomes shop_equip_area, with
        // sprites shop_equip_area_locked and shop_equip_area; Extras keep the id they are given.
        // Entries built without a criteria start available: the empty and scanner gizmos and every
        // extra. The rest carry one criteria plus their lock text.
        ShopItems = new List<UserShopItemDefinition>
        {
            Equip(ItemId.empty, 0, "Standard", "Plain play, no gadget.", null),
            Equip(ItemId.equip_scanner, 1, "Scanner", "Tap a gem and its partners glow.", null),
            Equip(ItemId.equip_area, 2, "Area", "Selects the 3x3 gems around the tap.", StatCriteria(UserStatId.people_saved, 10), "Rescue 10 people"),
            Equip(ItemId.equip_cross, 3, "Cross", "Selects the tapped row and column.", StatCriteria(UserStatId.gem_smash, 2), "Smash 3 shields"),
            Equip(ItemId.equip_magnet, 4, "Magnet", "Pulls in partners within two cells.", StatCriteria(UserStatId.full_charge_reached, 0), "Reach full charge"),
            Equip(ItemId.equip_quantum, 5, "Quantum", "Selects every gem of the same part.", StatCriteria(UserStatId.games_played, 3), "Play 4 games"),
            Equip(ItemId.equip_time_snatch, 6, "Time Snatch", "Each match adds a second.", StockCriteria(ItemId.equip_area, 0), "Own the Area gizmo"),
            Equip(ItemId.equip_smasher, 7, "Smasher", "Smashes through shields.", StatCriteria(UserStatId.people_saved, 30), "Rescue 31 people"),
            Addon(ItemId.addon_slow_time, 10, "Slow Time", StatCriteria(UserStatId.rounds_played, 1), "Play 2 rounds"),
            Addon(ItemId.addon_random_clear, 11, "Random Clear", StatCriteria(UserStatId.people_saved, 20), "Rescue 21 people"),
            Addon(ItemId.addon_smasher, 12, "Shield Smasher", StatCriteria(UserStatId.gem_smash, 0), "Smash a shield"),
            Addon(ItemId.addon_charge_duration, 13, "Charge Duration", StatCriteria(UserStatId.full_charge_reached, 1), "Reach full charge twice"),
            Addon(ItemId.addon_charge_speed, 14, "Charge Speed", StatCriteria(UserStatId.games_played, 1), "Play 2 games"),
            Addon(ItemId.addon_jammer, 15, "Jammer", StatCriteria(UserStatId.close_call, 0), "Clear a round at the last second"),
            Extra("iap_product_unlimited_time", 20, "Unlimited Play", "Play without waiting, for good.", 0, "iap_product_unlimited_time", true, Transaction(ItemId.unlimited_time_period, -1)),
            Extra("iap_product_unlimited_charge", 21, "Unlimited Charge", "Every game starts at full charge.", 0, "iap_product_unlimited_charge", true, Transaction(ItemId.start_charge, -1)),
            Extra("iap_product_unlock_gizmos", 22, "All Gizmos", "Unlocks every gizmo.", 0, "iap_product_unlock_gizmos", true,
                Transaction(ItemId.equip_area, 1), Transaction(ItemId.equip_cross, 1), Transaction(ItemId.equip_magnet, 1), Transaction(ItemId.equip_quantum, 1)),
            Extra("iap_product_unlock_addons", 23, "All Addons", "Unlocks every addon.", 0, "iap_product_unlock_addons", true,
                Transaction(ItemId.addon_slow_time, 1), Transaction(ItemId.addon_jammer, 1), Transaction(ItemId.addon_charge_speed, 1)),
            Extra("coins_unlimited_30", 24, "30 Minutes", "30 minutes of unlimited play for 1000 coins.", 1000, null, false, Transaction(ItemId.unlimited_time_period, 30)),
        };

        // Each achievement lists two criteria. The scope argument picks the stat window: game and
        // round for the first two, and the default total for the third.
        Achievements = new List<UserAchievementDefinition>
        {
            Achievement(UserAchievementId.first_rescue, "Rescue someone with the scanner", StatCriteria(UserStatId.people_saved, 0, UserStatScope.game), StockCriteria(ItemId.equip_scanner, 0)),
            Achievement(UserAchievementId.full_charge, "Reach full charge in a round", StatCriteria(UserStatId.full_charge_reached, 0, UserStatScope.round), StockCriteria(ItemId.equip_scanner, 0)),
            Achievement(UserAchievementId.well_equipped, "Own the Area gizmo after 5 games", StatCriteria(UserStatId.games_played, 4), StockCriteria(ItemId.equip_area, 0)),
        };

        // The reward pool handed to both ad handlers. The coin gift sets giftItem to invalid and
        // giftCredit to 500 instead of an item quantity, while the other two give an item and a
        // quantity.
        Gifts = new[]
        {
            Asset<GiftItemDefinition>("gift_charge", g => { g.giftItem = ItemId.start_charge; g.quantity = 100; g.giftImage = Sprite("start_charge"); g.format = "for a full start charge!"; }),
            Asset<GiftItemDefinition>("gift_minutes", g => { g.giftItem = ItemId.unlimited_time_period; g.quantity = 15; g.giftImage = Sprite("unlimited_time_period"); g.format = "for 15 minutes of unlimited play!"; }),
            Asset<GiftItemDefinition>("gift_coins", g => { g.giftItem = ItemId.invalid; g.giftCredit = 500; g.giftImage = Sprite("coins"); g.format = "for 500 coins!"; }),
        };

        // Six links, one per AddonTypes pair, each asset named after its item id.
        AddonLinks = AddonTypes.Select(p => Asset<ItemAddonEquipLink>(p.Key.ToString(), l => { l.itemId = p.Key; l.addonType = p.Value; })).ToList();

        // Built inside Template, so Engine.MakingTemplates is set while these objects are created
        // and reverts afterwards.
        ShopItemTemplate = Template(() =>
        {
            var binding = UI("ShopItem", null).Add<ShopUIBinding>();
            ShopItemParts(binding.gameObject);
            return binding;
        });

        ShopHeaderTemplate = Template(() =>
        {
            var header = UI("ShopHeader", null).Add<ShopUIHeader>();
            header.gameObject.Add<Image>();
            header.openImage = Sprite("header_open");
            header.closedImage = Sprite("header_closed");
            // The header's children are a Toggle with a Background/Checkmark image and an ItemName
            // label; the open and closed sprites are kept on the component itself.
            var toggle = UI("Toggle", header.gameObject).Add<Toggle>();
            Img(UI("Background", toggle.gameObject), "Checkmark");
            Label(header.gameObject, "ItemName");
            return header;
        });

        // Entry template carrying the four references the leaderboard fills: the avatar image and
        // the rank, username and score labels.
        LeaderboardEntryTemplate = Template(() =>
        {
            var entry = UI("LeaderboardEntry", null).Add<LeaderboardEntry>();
            entry.avatar = Img(entry.gameObject, "Avatar");
            entry.rank = Label(entry.gameObject, "Rank");
            entry.username = Label(entry.gameObject, "Username");
            entry.score = Label(entry.gameObject, "Score");
            return entry;
        });

        // Called last, after every field above has been assigned.
        MakeStageAssets();
    }

    /// <summary>The children a ShopUIBinding looks up: the shop's item template and its restore row.</summary>
    public static void ShopItemParts(GameObject item)
    {
        // Children are created under exact names: Image, ItemName, DescriptionPanel/Text,
        // PurchaseButton, GizmoStats with Range, Match and Charge, and Lock/Text. MenuScene's
        // Restore row calls this too, so the template and that row share one layout, and renaming
        // a child here renames it in both.
        Img(item, "Image");
        Label(item, "ItemName");
        Label(UI("DescriptionPanel", item), "Text");
        // The empty string, unlike null, still gives the button a Text label child.
        Btn(item, "PurchaseButton", null, "");
        // GizmoStats is created inactive, so its three labels stay hidden until something
        // activates it.
        var stats = UI("GizmoStats", item, false);
        Label(stats, "Range");
        Label(stats, "Match");
        Label(stats, "Charge");
        Label(UI("Lock", item), "Text");
    }

    private static UserShopTransaction Transaction(ItemId id, int quantity)
    {
        // Transaction assets are named after the item alone, so two transactions for the same item
        // share an asset name while remaining separate objects.
        return Asset<UserShopTransaction>(id.ToString(), t => { t.Id = id; t.Quantity = quantity; });
    }

    private static UserStatCriteria StatCriteria(UserStatId stat, int moreThan, UserStatScope scope = UserStatScope.total)
    {
        // The asset name is just the stat, so both people_saved criteria are named people_saved
        // and only CriteriaId tells them apart. For example, StatCriteria(people_saved, 30) gives
        // CriteriaId people_saved_30, Value1 30 and Equality MoreThan.
        return Asset<UserStatCriteria>(stat.ToString(), c =>
        {
            c.CriteriaId = stat + "_" + moreThan;
            c.StatId = stat;
            c.StatScope = scope;
            c.Equality = UserStatEquality.MoreThan;
            c.Value1 = moreThan;
            c.RepeatCount = 1;
        });
    }

    private static InventoryCriteria StockCriteria(ItemId item, int moreThan)
    {
        // Same shape as StatCriteria but keyed on an inventory item: StockCriteria(equip_area, 0)
        // yields CriteriaId equip_area_0 and Value1 0 with MoreThan. It sets no scope.
        return Asset<InventoryCriteria>(item.ToString(), c =>
        {
            c.CriteriaId = item + "_" + moreThan;
            c.ItemId = item;
            c.Equality = UserStatEquality.MoreThan;
            c.Value1 = moreThan;
            c.RepeatCount = 1;
        });
    }

    private static UserShopItemDefinition ShopItem(string id, int order, string name, string description, UserShopItemCategory category, BaseCriteria criteria, string lockText, params UserShopTransaction[] transactions)
    {
        return Asset<UserShopItemDefinition>(id, s =>
        {
            s.Id = id;
            s.Order = order;
            s.Name = name;
            s.Description = description;
            s.Category = category;
            // A null criteria gives an empty list and IsAvailable true; otherwise the single
            // criteria is wrapped in a list and the item starts unavailable.
            s.Criteria = criteria == null ? new List<BaseCriteria>() : new List<BaseCriteria> { criteria };
            s.IsAvailable = criteria == null;
            s.LockDescription = lockText;
            s.Transactions = transactions.ToList();
            // Both sprites derive from the id, for example shop_equip_cross_locked and
            // shop_equip_cross.
            s.DefaultImage = Sprite(id + "_locked");
            s.AvailableImage = Sprite(id);
        });
    }

    private static UserShopItemDefinition Equip(ItemId item, int order, string name, string description, BaseCriteria criteria, string lockText = null)
    {
        // Every equip entry grants exactly one unit of its gizmo through a single transaction.
        return ShopItem("shop_" + item, order, name, description, UserShopItemCategory.equip, criteria, lockText, Transaction(item, 1));
    }

    private static UserShopItemDefinition Addon(ItemId item, int order, string name, BaseCriteria criteria, string lockText)
    {
        // The description is derived from the name, for example "Addon: Slow Time".
        return ShopItem("shop_" + item, order, name, "Addon: " + name, UserShopItemCategory.addon, criteria, lockText, Transaction(item, 1));
    }

    private static UserShopItemDefinition Extra(string id, int order, string name, string description, int price, string iapId, bool nonConsumable, params UserShopTransaction[] transactions)
    {
        // Extras are built with no criteria, so they start available. Pricing is set on the
        // returned asset after ShopItem's setup has already run.
        var item = ShopItem(id, order, name, description, UserShopItemCategory.extras, null, null, transactions);
        item.Price = price;
        // IsIAP follows from iapId. The coin purchase passes null, which makes it the one extra
        // with IsIAP false and a Price of 1000.
        item.IsIAP = iapId != null;
        item.IAP_Id = iapId;
        item.NonConsumable = nonConsumable;
        return item;
    }

    private static UserAchievementDefinition Achievement(UserAchievementId id, string description, params BaseCriteria[] criteria)
    {
        return Asset<UserAchievementDefinition>(id.ToString(), a =>
        {
            a.Id = id;
            a.Description = description;
            // googleId is derived from the enum name, for example achievement_first_rescue.
            a.googleId = "achievement_" + id;
            a.Criteria = criteria.ToList();
        });
    }
}
