// Small helpers the scene and asset builders share.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Build
{
    public static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local position, rotation and scale as
        // created, rather than preserving its world placement under the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Activation is applied after parenting, so an object built inactive stays that way until
        // something activates it.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a RectTransform sized width by height, which is 100 by 100 unless other values are
    /// given.
    /// </summary>
    public static GameObject UI(string name, GameObject parent, bool active = true, float width = 100, float height = 100)
    {
        var go = Obj(name, parent, active);
        ((RectTransform)go.AddComponent(typeof(RectTransform))).sizeDelta = new Vector2(width, height);
        return go;
    }

    public static T Add<T>(this GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    public static TextMeshProUGUI Label(GameObject parent, string name, string text = "")
    {
        var label = UI(name, parent).Add<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Button Btn(GameObject parent, string name, UnityAction onClick, string text = null)
    {
        var button = UI(name, parent).Add<Button>();
        button.gameObject.Add<Image>();
        if (onClick != null) button.onClick.AddListener(onClick);
        // Null makes no label, but an empty string still adds an empty Text child; ShopItemParts
        // uses that for PurchaseButton.
        if (text != null) Label(button.gameObject, "Text", text);
        return button;
    }

    public static Image Img(GameObject parent, string name, bool active = true)
    {
        return UI(name, parent, active).Add<Image>();
    }

    public static SpriteRenderer SpriteObj(GameObject parent, string name, string sprite, bool active = true)
    {
        var renderer = Obj(name, parent, active).Add<SpriteRenderer>();
        renderer.sprite = Sprite(sprite);
        return renderer;
    }

    /// <summary>The volume toggle with its Off image, muting every AudioSource on the given objects.</summary>
    public static void VolumeToggle(GameObject parent, params AudioSource[] sources)
    {
        var volume = UI("VolumeToggle", parent);
        var toggleVolume = volume.Add<ToggleVolume>();
        volume.Add<Toggle>();
        // The Off image is a child of the toggle object and is handed to ToggleVolume along with
        // the sources.
        toggleVolume.offImage = Img(volume, "Off");
        toggleVolume.audioSources = sources;
    }

    /// <summary>A blank placeholder sprite; the name tells what it stands for.</summary>
    public static Sprite Sprite(string name)
    {
        // Only the name is set, and show prints sprite names, so this name is what the host output
        // reports.
        return new Sprite { name = name };
    }

    public static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    /// <summary>Makes a template (a prefab): not live, only ever copied by Instantiate.</summary>
    public static T Template<T>(Func<T> make)
    {
        // The previous flag is restored in finally, so nested Template calls and a make that
        // throws both leave the flag as it was.
        var before = Engine.MakingTemplates;
        Engine.MakingTemplates = true;
        try { return make(); }
        finally { Engine.MakingTemplates = before; }
    }

    public static T Asset<T>(string name, Action<T> setup = null) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        // Setup runs after the name is assigned, so it can read asset.name.
        setup?.Invoke(asset);
        return asset;
    }
}
