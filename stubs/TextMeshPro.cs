// Stand-in for TextMeshPro (TMPro), which no registry serves: texts hold what is set on them, a font knows its
// own characters and an input field takes typed text up to its limit while it is focused. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3
    }

    public class TMP_FontAsset : ScriptableObject
    {
        // The characters the font has glyphs for.
        public readonly HashSet<char> characters = new HashSet<char>();

        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false) => characters.Contains(character);
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool richText = true;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public int characterLimit;
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public bool richText = true;
        public LineType lineType;
        public TMP_FontAsset fontAsset;
        private string current = "";

        public bool isFocused { get; private set; }

        // Cut at the limit; the text and placeholder show it and listeners are told.
        public string text
        {
            get => current;
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit)
                {
                    value = value.Substring(0, characterLimit);
                }
                if (value == current)
                {
                    return;
                }
                current = value;
                if (textComponent)
                {
                    textComponent.text = value;
                }
                if (placeholder)
                {
                    placeholder.enabled = value.Length == 0;
                }
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                ActivateInputField();
            }
        }

        // Keys typed while focused.
        public void Type(string typed)
        {
            if (isFocused)
            {
                text = current + typed;
            }
        }

        // Enter while focused: submits and leaves the field.
        public void Submit()
        {
            if (isFocused)
            {
                onSubmit.Invoke(current);
                DeactivateInputField();
            }
        }
    }
}
