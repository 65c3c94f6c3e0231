// Stand-in for Unity's UI, events and event system, and for the TextMesh Pro package: state only,
// with the events, toggles, dropdowns and text links behaving as the scripts rely on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase<TAction> : ICloneableEvent where TAction : Delegate
    {
        protected List<TAction> _listeners = new List<TAction>();
        public void AddListener(TAction call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public object CloneEvent()
        {
            var copy = (UnityEventBase<TAction>)MemberwiseClone();
            copy._listeners = new List<TAction>(_listeners);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var l in _listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// Always holds an instance, whereas Unity's EventSystem.current is null until an
        /// EventSystem is active in the scene.
        /// </summary>
        public static EventSystem current = new EventSystem();
        public GameObject currentSelectedGameObject { get; set; }
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleGroup _group;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                _group?.toggles.Remove(this);
                _group = value;
                _group?.toggles.Add(this);
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value && _group != null)
                    foreach (var other in _group.toggles.Where(t => t != this && t.isOn).ToArray()) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        public List<Toggle> toggles = new List<Toggle>();
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition = 1f;
    }

    public class VerticalLayoutGroup : Behaviour { }

    public class ContentSizeFitter : Behaviour { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public struct TMP_LinkInfo
    {
        internal string id;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        public string GetLinkID() { return id; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";
        public float fontSize = 10f;
        /// <summary>
        /// Reparses the text on every read, so links are current without any mesh update, whereas
        /// TextMesh Pro fills textInfo when the text is laid out, for example after
        /// ForceMeshUpdate.
        /// </summary>
        public TMP_TextInfo textInfo { get { return Parse(out _); } }

        public string text { get { return _text; } set { _text = value ?? ""; } }

        /// <summary>The text without its rich-text tags, as it shows.</summary>
        public string GetParsedText()
        {
            Parse(out var visible);
            return visible;
        }

        private TMP_TextInfo Parse(out string visible)
        {
            var links = new List<TMP_LinkInfo>();
            var shown = new System.Text.StringBuilder();
            for (var i = 0; i < _text.Length; i++)
            {
                // Any text between '<' and the next '>' is removed as a tag, whereas TextMesh Pro
                // shows tags it does not recognise as plain text; a '<' with no later '>' stays
                // visible.
                var close = _text[i] == '<' ? _text.IndexOf('>', i) : -1;
                if (close < 0)
                {
                    shown.Append(_text[i]);
                    continue;
                }
                var tag = _text.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link=")) links.Add(new TMP_LinkInfo { id = tag.Substring(5).Trim('"'), linkTextfirstCharacterIndex = shown.Length });
                else if (tag == "/link" && links.Count > 0)
                {
                    var last = links[links.Count - 1];
                    last.linkTextLength = shown.Length - last.linkTextfirstCharacterIndex;
                    links[links.Count - 1] = last;
                }
                i = close;
            }
            visible = shown.ToString();
            return new TMP_TextInfo { linkInfo = links.ToArray() };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// Lays the text out plainly from the top left of its rect, a character being 0.6 of the
        /// font size wide and a line 1.2 of it high, wrapping at the rect's width, and returns the
        /// link under the position, or -1.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var rect = text.rectTransform;
            var origin = camera != null ? camera.WorldToScreenPoint(rect.position) : rect.position;
            float charWidth = text.fontSize * 0.6f, lineHeight = text.fontSize * 1.2f;
            var left = origin.x - rect.sizeDelta.x / 2;
            var top = origin.y + rect.sizeDelta.y / 2;
            var perLine = Math.Max(1, (int)(rect.sizeDelta.x / charWidth));
            var row = (int)Math.Floor((top - position.y) / lineHeight);
            var column = (int)Math.Floor((position.x - left) / charWidth);
            if (row < 0 || column < 0 || column >= perLine) return -1;

            var visible = text.GetParsedText();
            int line = 0, col = 0, hit = -1;
            for (var i = 0; i < visible.Length && hit < 0; i++)
            {
                if (visible[i] == '\n')
                {
                    line++;
                    col = 0;
                    continue;
                }
                if (col == perLine)
                {
                    line++;
                    col = 0;
                }
                if (line == row && col == column) hit = i;
                col++;
            }
            var links = text.textInfo.linkInfo;
            for (var i = 0; i < links.Length; i++)
                if (hit >= links[i].linkTextfirstCharacterIndex && hit < links[i].linkTextfirstCharacterIndex + links[i].linkTextLength) return i;
            return -1;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int _value;

        public int value
        {
            get { return _value; }
            set
            {
                // The value is stored without clamping to the options' range, unlike TMP_Dropdown,
                // which clamps it to the list before storing it.
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<OptionData> newOptions) { options.AddRange(newOptions); }

        public void ClearOptions() { options.Clear(); }
    }
}
