// Stand-in for Rewired, the game's input library, which no registry serves: the host names its actions and says
// which buttons are held or pressed this frame.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum AxisRange
    {
        Full,
        Positive,
        Negative
    }

    public class InputAction
    {
        public int id;
        public string name;
    }

    public static class ReInput
    {
        public class MappingHelper
        {
            // The actions the host has, by id.
            public readonly Dictionary<int, InputAction> actions = new Dictionary<int, InputAction>();

            public InputAction GetAction(int actionId) => actions.TryGetValue(actionId, out InputAction action) ? action : null;

            public InputAction GetAction(string actionName) => actions.Values.FirstOrDefault(action => action.name == actionName);
        }

        public static bool isReady => mapping.actions.Count > 0;

        public static MappingHelper mapping { get; } = new MappingHelper();
    }

    public class Player
    {
        // Buttons held down, and those that went down this frame, by action id.
        public readonly HashSet<int> held = new HashSet<int>();
        public readonly HashSet<int> pressed = new HashSet<int>();

        public bool GetButton(int actionId) => held.Contains(actionId);

        public bool GetButtonDown(int actionId) => pressed.Contains(actionId);

        public bool GetButtonDown(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            return action != null && GetButtonDown(action.id);
        }
    }
}
