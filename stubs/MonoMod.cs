// Stand-in for MonoMod's HookGen: nothing can detour a method here, so it keeps each method's hooks,
// and the stand-in game's hooked methods run through them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        public static void Add(MethodBase method, Delegate hook) => Hooks(method).Add(hook);

        public static void Remove(MethodBase method, Delegate hook) => Hooks(method).Remove(hook);

        private static List<Delegate> Hooks(MethodBase method) =>
            hooks.TryGetValue(method, out var list) ? list : hooks[method] = new List<Delegate>();

        // Each hook wraps the rest, the last added outermost.
        internal static void Call<T>(MethodBase method, T self, Action<T> original)
        {
            foreach (Action<Action<T>, T> hook in Hooks(method).ToArray())
            {
                var orig = original;
                original = target => hook(orig, target);
            }
            original(self);
        }
    }
}
