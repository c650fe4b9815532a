// Stand-in for MonoMod.RuntimeDetour and for the game's HookGen'd `On.` hooks (MMHOOK), which no registry serves.
// Nothing is patched at run time: a hook is recorded on its method, and the stand-ins' hooked methods run through
// every hook recorded on them, each given the next one (in the end the method's own body) as `orig`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // Each method as it last ran with its hooks, made again only when a hook is added.
        private static readonly Dictionary<MethodBase, (int count, Delegate chain)> chains = new Dictionary<MethodBase, (int, Delegate)>();

        public Hook(MethodBase from, Delegate to)
        {
            if (!hooks.TryGetValue(from, out List<Delegate> list))
            {
                list = hooks[from] = new List<Delegate>();
            }
            list.Add(to);
        }

        // The method as it runs with its hooks: the last one put is called first.
        public static T Chain<T>(MethodBase method, T body) where T : Delegate
        {
            hooks.TryGetValue(method, out List<Delegate> list);
            if (chains.TryGetValue(method, out (int count, Delegate chain) made) && made.count == (list?.Count ?? 0))
            {
                return (T)made.chain;
            }
            Delegate orig = body;
            foreach (Delegate hook in list ?? new List<Delegate>())
            {
                orig = Wrap(hook, (T)orig);
            }
            chains[method] = (list?.Count ?? 0, orig);
            return (T)orig;
        }

        // A delegate of the method's shape that calls the hook with the inner one as orig.
        private static T Wrap<T>(Delegate hook, T orig) where T : Delegate
        {
            ParameterExpression[] parameters = typeof(T).GetMethod("Invoke").GetParameters()
                .Select(parameter => Expression.Parameter(parameter.ParameterType, parameter.Name)).ToArray();
            Expression call = Expression.Invoke(Expression.Constant(hook), new Expression[] { Expression.Constant(orig) }.Concat(parameters));
            return Expression.Lambda<T>(call, parameters).Compile();
        }
    }
}

namespace On.RoR2.UI
{
    public static class CharacterSelectController
    {
        public delegate void orig_Awake(global::RoR2.UI.CharacterSelectController self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.CharacterSelectController self);

        private static readonly List<hook_Awake> awake = new List<hook_Awake>();

        public static event hook_Awake Awake
        {
            add => awake.Add(value);
            remove => awake.Remove(value);
        }

        internal static void RunAwake(global::RoR2.UI.CharacterSelectController self, orig_Awake body)
        {
            orig_Awake orig = body;
            foreach (hook_Awake hook in awake)
            {
                orig_Awake inner = orig;
                orig = controller => hook(inner, controller);
            }
            orig(self);
        }
    }
}

namespace On.RoR2
{
    public static class PauseManager
    {
        public delegate void orig_CCTogglePause(global::RoR2.ConCommandArgs args);

        public delegate void hook_CCTogglePause(orig_CCTogglePause orig, global::RoR2.ConCommandArgs args);

        private static readonly List<hook_CCTogglePause> togglePause = new List<hook_CCTogglePause>();

        public static event hook_CCTogglePause CCTogglePause
        {
            add => togglePause.Add(value);
            remove => togglePause.Remove(value);
        }

        internal static void RunCCTogglePause(global::RoR2.ConCommandArgs args, orig_CCTogglePause body)
        {
            orig_CCTogglePause orig = body;
            foreach (hook_CCTogglePause hook in togglePause)
            {
                orig_CCTogglePause inner = orig;
                orig = a => hook(inner, a);
            }
            orig(args);
        }
    }
}
