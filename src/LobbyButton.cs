/*
 * Hooks the lobby's Awake to clone ProperSave's Load button into a Saves button placed to its
 * left, which opens SavePopup with ProperSave's button as a template. Init must run first to
 * install the hook; the hook lets the game's own Awake finish before building, and any exception
 * while building is logged rather than thrown, so the lobby still opens. The clone joins the
 * lobby's mouse-and-keyboard filter, while for a gamepad a hidden hint and an extra input event on
 * the lobby open the same popup. Three nested components then poll: HostOnly greys the button,
 * GlyphLabel and GamepadHint refresh glyph text once a second.
 */
using System;
using System.Linq;
using Rewired;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProperSaveMultiSave
{
    // The button to pick a save in the lobby.
    internal static class LobbyButton
    {
        // ProperSave's Load button.
        private const string PROPER_SAVE_BUTTON = "[ProperSave] Load";

        // The name of our copy of it.
        private const string BUTTON_NAME = "[ProperSaveMultiSave] Select";
        private const string LABEL = "Saves";
        private const float SPACING = 8f;

        /// <summary>
        /// Exposes the nested HostOnly rule outside this class, so it matches what the button and
        /// the gamepad event use.
        /// </summary>
        public static bool CanLoad => HostOnly.CanLoad;

        public static void Init()
        {
            // Create runs after the Awake of every lobby that opens, so each lobby gets its own
            // button.
            On.RoR2.UI.CharacterSelectController.Awake += Awake;
        }

        // Adds our button once the lobby is set up.
        private static void Awake(On.RoR2.UI.CharacterSelectController.orig_Awake orig, CharacterSelectController self)
        {
            // The original Awake runs first so the lobby is set up before Create searches it.
            orig(self);
            try
            {
                Create(self);
            }
            catch (Exception e)
            {
                Log.Error($"Could not add the button for the saves to the lobby: {e}");
            }
        }

        // Copies ProperSave's Load button so ours has its look, places it left of it and opens the
        // popup from there.
        private static void Create(CharacterSelectController lobby)
        {
            // Searches the whole lobby, inactive objects included, because the button can sit at
            // any depth below it.
            Transform load = FindChild(lobby.transform, PROPER_SAVE_BUTTON);
            if (!load)
            {
                Log.Warning("ProperSave's Load button isn't there, the saves can't be picked in this lobby");
                return;
            }

            // The clone shares the original's parent, so the original's anchors and size keep
            // their meaning for the offset below.
            GameObject select = UnityEngine.Object.Instantiate(load.gameObject, load.parent);
            select.name = BUTTON_NAME;
            UiHelpers.MakePlain(select, LABEL);

            HGButton button = select.GetComponent<HGButton>();
            // A fresh event means no listener copied with the original runs on a click.
            button.onClick = new Button.ButtonClickedEvent();
            // The lambda captures this lobby and ProperSave's button, so each click opens the
            // popup for the lobby the button belongs to.
            button.onClick.AddListener(() => SavePopup.Open(lobby, load.gameObject));

            RectTransform slot = (RectTransform)load;
            // Moves left by one button width plus the gap: a load button at x 300 with width 200
            // puts ours at 300 - 208 = 92.
            select.GetComponent<RectTransform>().anchoredPosition = slot.anchoredPosition - new Vector2(slot.sizeDelta.x + SPACING, 0);

            // Shown only with mouse and keyboard like the game's own buttons there; with a gamepad
            // the saves open with a button of their own.
            foreach (InputSourceFilter filter in lobby.GetComponents<InputSourceFilter>())
            {
                if (filter.requiredInputSource == MPEventSystem.InputSource.MouseAndKeyboard)
                {
                    // The array grows by one and the clone goes last; only the first matching
                    // filter gets it.
                    Array.Resize(ref filter.objectsToFilter, filter.objectsToFilter.Length + 1);
                    filter.objectsToFilter[filter.objectsToFilter.Length - 1] = select;
                    break;
                }
            }

            // HostOnly then rechecks the host rule every frame and greys this button.
            select.AddComponent<HostOnly>().button = button;

            // Must follow the move above, because the hint copies the clone's final position.
            AddGamepadOpener(lobby, select, load.gameObject);
            FixGamepadLoad(lobby);
        }

        // Makes the glyphs of ProperSave's gamepad action show its whole binding and keeps them up to
        // date while a gamepad is used.
        private static void FixGamepadLoad(CharacterSelectController lobby)
        {
            // ProperSave's own gamepad event is told apart from the game's by the namespace of its
            // component type; without one, nothing is changed.
            HGGamepadInputEvent input = lobby.GetComponents<HGGamepadInputEvent>().FirstOrDefault(i => i.GetType().Namespace?.StartsWith("ProperSave") == true);
            if (!input || string.IsNullOrEmpty(input.actionName))
            {
                return;
            }

            foreach (InputBindingDisplayController glyph in lobby.GetComponentsInChildren<InputBindingDisplayController>(true))
            {
                // Only glyphs bound to that same action are changed.
                if (glyph.actionName == input.actionName)
                {
                    // The full axis range shows the whole binding, and with no explicit input
                    // source the glyph follows the device in use.
                    glyph.axisRange = AxisRange.Full;
                    glyph.useExplicitInputSource = false;
                    TextMeshProUGUI text = glyph.GetComponent<TextMeshProUGUI>();
                    if (text)
                    {
                        // Each matching glyph that has text gets its own GlyphLabel.
                        GlyphLabel label = glyph.gameObject.AddComponent<GlyphLabel>();
                        label.text = text;
                        label.actionName = input.actionName;
                    }
                }
            }
        }

        // With a gamepad the saves open with a button of their own, shown by a hint in place of our
        // button while that input is active.
        private static void AddGamepadOpener(CharacterSelectController lobby, GameObject select, GameObject template)
        {
            // Null when Rewired isn't ready or the action can't be read, which ends the gamepad
            // setup here.
            string action = Gamepad.ActionName(Gamepad.OPEN_ACTION);
            if (action == null)
            {
                Log.Warning("The gamepad button for the saves can't be found, with a gamepad they can only be opened with the mouse");
                return;
            }

            GameObject hint = new GameObject("[ProperSaveMultiSave] Gamepad hint", typeof(RectTransform));
            // Starts hidden; the input event below lists it as the object to show while it is
            // active.
            hint.SetActive(false);
            RectTransform hintBox = (RectTransform)hint.transform;
            RectTransform box = (RectTransform)select.transform;
            // Same parent, anchors, pivot, position and size as the clone, so the hint sits
            // exactly over it.
            hintBox.SetParent(box.parent, false);
            hintBox.anchorMin = box.anchorMin;
            hintBox.anchorMax = box.anchorMax;
            hintBox.pivot = box.pivot;
            hintBox.anchoredPosition = box.anchoredPosition;
            hintBox.sizeDelta = box.sizeDelta;

            TextMeshProUGUI text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.rectTransform.SetParent(hintBox, false);
            // Stretched to fill the hint box with no margin.
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = Vector2.zero;
            text.rectTransform.offsetMax = Vector2.zero;
            text.alignment = TextAlignmentOptions.Center;
            text.fontSize = 24f;
            // Not a raycast target, so it never takes a click.
            text.raycastTarget = false;
            // Borrows the font of ProperSave's button when it has one, so the hint matches it;
            // otherwise TextMeshPro's default stays.
            TMP_FontAsset font = template.GetComponentInChildren<TextMeshProUGUI>(true)?.font;
            if (font)
            {
                text.font = font;
            }

            GamepadHint handler = hint.AddComponent<GamepadHint>();
            handler.text = text;
            handler.actionName = action;

            // Added to the lobby object itself, so it goes away with the lobby.
            HGGamepadInputEvent input = lobby.gameObject.AddComponent<HGGamepadInputEvent>();
            input.actionName = action;
            UILayerKey layer = lobby.GetComponent<UILayerKey>();
            // The lobby's own layer key, else the nearest one above it, keeps the action from
            // firing while another layer is on top.
            input.requiredTopLayer = layer ? layer : lobby.GetComponentInParent<UILayerKey>();
            input.enabledObjectsIfActive = new[] { hint };
            input.actionEvent = new UnityEvent();
            input.actionEvent.AddListener(() =>
            {
                // The mouse button is greyed by HostOnly, but this path has no button, so the host
                // rule is checked on each press.
                if (HostOnly.CanLoad)
                {
                    SavePopup.Open(lobby, template);
                }
            });
        }

        // The first object below the parent, or the parent itself, with that name.
        private static Transform FindChild(Transform parent, string name)
        {
            // GetComponentsInChildren includes the parent and inactive objects; if names repeat,
            // the first one found wins.
            foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
            {
                if (child.name == name)
                {
                    return child;
                }
            }
            return null;
        }

        // Greys the save button for players in a lobby they don't own.
        private class HostOnly : MonoBehaviour
        {
            public HGButton button;

            public static bool CanLoad
            {
                get
                {
                    LobbyManager lobby = PlatformSystems.lobbyManager;
                    // True with no lobby manager, for a lobby the player owns, or when they are
                    // neither in a lobby nor owning one; a member who isn't the owner is refused.
                    return lobby == null || lobby.isInLobby == lobby.ownsLobby;
                }
            }

            private void Update()
            {
                bool can = CanLoad;
                // Writes only on a change, so the button isn't reset every frame.
                if (button && button.interactable != can)
                {
                    button.interactable = can;
                }
            }
        }

        // Keeps a glyph of ProperSave's action up to date while a gamepad is used.
        private class GlyphLabel : MonoBehaviour
        {
            public TextMeshProUGUI text;
            public string actionName;
            private float nextUpdate;

            private void OnEnable()
            {
                // Zero makes the next LateUpdate refresh at once whenever the object is shown
                // again.
                nextUpdate = 0;
            }

            private void LateUpdate()
            {
                // Unscaled time keeps the once-a-second refresh going while the game is paused.
                if (Time.unscaledTime < nextUpdate || !text)
                {
                    return;
                }
                nextUpdate = Time.unscaledTime + 1;

                MPEventSystem eventSystem = MPEventSystemManager.primaryEventSystem;
                // With mouse and keyboard the text is left as it was.
                if (Gamepad.IsUsed(eventSystem))
                {
                    text.text = Glyphs.GetGlyphString(eventSystem, actionName, AxisRange.Full);
                }
            }
        }

        // The hint saying which button opens the saves.
        private class GamepadHint : MonoBehaviour
        {
            public TextMeshProUGUI text;
            public string actionName;
            private float nextUpdate;

            private void OnEnable()
            {
                nextUpdate = 0;
            }

            private void Update()
            {
                if (Time.unscaledTime < nextUpdate || !text)
                {
                    return;
                }
                nextUpdate = Time.unscaledTime + 1;

                MPEventSystem eventSystem = MPEventSystemManager.primaryEventSystem;
                // Without an event system the glyph is empty and only the word shows.
                string glyph = eventSystem ? Glyphs.GetGlyphString(eventSystem, actionName, AxisRange.Full) : "";
                text.text = $"{glyph} Saves";
                // Greyed for a lobby member who isn't the owner, matching the greyed button.
                text.color = HostOnly.CanLoad ? Color.white : new Color(0.3f, 0.3f, 0.3f);
            }
        }
    }
}
