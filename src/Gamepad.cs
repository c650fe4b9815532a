using Rewired;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProperSaveMultiSave
{
    // Gamepad navigation for our UI.
    internal static class Gamepad
    {
        // Actions of the game's own input mapping.
        public const int OPEN_ACTION = 19;
        public const int SUBMIT_ACTION = 14;
        public const int CANCEL_ACTION = 15;
        public const int SCROLL_UP_ACTION = 29;
        public const int SCROLL_DOWN_ACTION = 30;

        // The name of an action, or null if it can't be found.
        public static string ActionName(int action)
        {
            try
            {
                // Null before Rewired is ready and for an action id the mapping lacks.
                return ReInput.isReady ? ReInput.mapping.GetAction(action)?.name : null;
            }
            catch (System.Exception e)
            {
                Log.Debug($"Could not find the input action {action}: {e.Message}");
                return null;
            }
        }

        // Whether a gamepad is the last device that was used.
        public static bool IsUsed(MPEventSystem eventSystem)
        {
            // A missing event system counts as not a gamepad.
            return eventSystem && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad;
        }

        // A layer of the game UI, so the buttons behind us don't catch the gamepad.
        public static UILayerKey AddLayer(GameObject gameObject, int priority)
        {
            // A new layer object on each call, so each key gets a layer of its own.
            UILayer layer = ScriptableObject.CreateInstance<UILayer>();
            layer.priority = priority;
            UILayerKey key = gameObject.AddComponent<UILayerKey>();
            key.layer = layer;
            // Empty events, so the key has no null event fields.
            key.onBeginRepresentTopLayer = new UnityEvent();
            key.onEndRepresentTopLayer = new UnityEvent();
            return key;
        }

        // Highest priority of any open layer, so ours can go above them.
        public static int TopPriority()
        {
            // Starting at 0 means this is never below 0, even with no layers or only negative
            // priorities.
            int top = 0;
            foreach (UILayerKey key in InstanceTracker.GetInstancesList<UILayerKey>())
            {
                if (key && key.layer && key.layer.priority > top)
                {
                    top = key.layer.priority;
                }
            }
            return top;
        }

        // Makes a button of ours react to the gamepad only while our layer is on top, with automatic
        // navigation between the buttons.
        public static void Setup(MPButton button, UILayerKey layer)
        {
            button.requiredTopLayer = layer;
            button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
        }

        // Moves the list so an entry is inside its viewport.
        public static void ScrollTo(ScrollRect scroll, RectTransform item)
        {
            if (!scroll || !item)
            {
                return;
            }

            // The layout has to be current, or the bounds below use old positions of entries that
            // were just added or moved.
            Canvas.ForceUpdateCanvases();
            Rect view = scroll.viewport.rect;
            Bounds entry = RectTransformUtility.CalculateRelativeRectTransformBounds(scroll.viewport, item);
            float offset = 0f;
            // Bounds are in viewport space. If the entry is taller than the view, its top edge
            // wins.
            if (entry.max.y > view.yMax)
            {
                offset = entry.max.y - view.yMax;
            }
            else if (entry.min.y < view.yMin)
            {
                offset = entry.min.y - view.yMin;
            }
            if (offset != 0f)
            {
                // Entry 20 above the top: offset 20, content moves down 20 so the entry's top
                // meets the view's top.
                scroll.content.anchoredPosition -= new Vector2(0, offset);
            }
        }
    }
}
