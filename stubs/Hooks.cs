// Stand-in for the generated hook events (On.*): attaching a hook to a game method, and the chain
// that a hooked stand-in game method runs through: the newest hook first, each one's orig calling
// the next, and the game's own body last.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Body = RoR2.BodyIndex;
using CSC = RoR2.UI.CharacterSelectController;
using LPC = RoR2.UI.LoadoutPanelController;
using Master = RoR2.CharacterMaster;

namespace On
{
    internal static class Hooks
    {
        static readonly Dictionary<Type, List<Delegate>> attached = new();

        static List<Delegate> Of(Type orig) => attached.TryGetValue(orig, out var hooks) ? hooks : attached[orig] = new();
        /// <summary>
        /// A hook is filed under the type of its first parameter, its orig delegate, which is the
        /// key Chain looks up; MonoMod's generated events instead detour the game method itself, so
        /// their hooks run on any call to it.
        /// </summary>
        static Type OrigOf(Delegate hook) => hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;

        internal static void Add(Delegate hook) => Of(OrigOf(hook)).Add(hook);
        internal static void Remove(Delegate hook) { var hooks = Of(OrigOf(hook)); var i = hooks.LastIndexOf(hook); if (i >= 0) hooks.RemoveAt(i); }
        internal static void Clear() => attached.Clear();

        /// <summary>The method as the game calls it: every attached hook, then <paramref name="body"/>.</summary>
        internal static TOrig Chain<TOrig>(TOrig body) where TOrig : Delegate
        {
            Delegate orig = body;
            var args = typeof(TOrig).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            foreach (var hook in Of(typeof(TOrig)))
                orig = Expression.Lambda<TOrig>(Expression.Invoke(Expression.Constant(hook), args.Prepend<Expression>(Expression.Constant(orig))), args).Compile();
            return (TOrig)orig;
        }
    }
}

namespace On.RoR2
{
    public static class NetworkUser
    {
        public delegate void orig_SetBodyPreference(global::RoR2.NetworkUser self, Body bodyIndex);
        public delegate void hook_SetBodyPreference(orig_SetBodyPreference orig, global::RoR2.NetworkUser self, Body bodyIndex);
        public static event hook_SetBodyPreference SetBodyPreference { add => Hooks.Add(value); remove => Hooks.Remove(value); }
    }

    public static class CharacterMaster
    {
        public delegate void orig_AddDeployable(Master self, global::RoR2.Deployable deployable, global::RoR2.DeployableSlot slot);
        public delegate void hook_AddDeployable(orig_AddDeployable orig, Master self, global::RoR2.Deployable deployable, global::RoR2.DeployableSlot slot);
        public static event hook_AddDeployable AddDeployable { add => Hooks.Add(value); remove => Hooks.Remove(value); }
    }
}

namespace On.RoR2.Loadout
{
    public static class BodyLoadoutManager
    {
        public delegate void orig_SetSkinIndex(global::RoR2.Loadout.BodyLoadoutManager self, Body bodyIndex, uint skinIndex);
        public delegate void hook_SetSkinIndex(orig_SetSkinIndex orig, global::RoR2.Loadout.BodyLoadoutManager self, Body bodyIndex, uint skinIndex);
        public static event hook_SetSkinIndex SetSkinIndex { add => Hooks.Add(value); remove => Hooks.Remove(value); }
    }
}

namespace On.RoR2.UI
{
    public static class LoadoutPanelController
    {
        public delegate void orig_Awake(LPC self);
        public delegate void hook_Awake(orig_Awake orig, LPC self);
        public static event hook_Awake Awake { add => Hooks.Add(value); remove => Hooks.Remove(value); }
        public delegate void orig_OnEnable(LPC self);
        public delegate void hook_OnEnable(orig_OnEnable orig, LPC self);
        public static event hook_OnEnable OnEnable { add => Hooks.Add(value); remove => Hooks.Remove(value); }
        public delegate void orig_Rebuild(LPC self);
        public delegate void hook_Rebuild(orig_Rebuild orig, LPC self);
        public static event hook_Rebuild Rebuild { add => Hooks.Add(value); remove => Hooks.Remove(value); }

        public static class Row
        {
            public delegate void orig_ctor(LPC.Row self, LPC owner, Body bodyIndex, string titleToken);
            public delegate void hook_ctor(orig_ctor orig, LPC.Row self, LPC owner, Body bodyIndex, string titleToken);
            public static event hook_ctor ctor { add => Hooks.Add(value); remove => Hooks.Remove(value); }
            public delegate void orig_FinishSetup(LPC.Row self, bool addWIPIcons);
            public delegate void hook_FinishSetup(orig_FinishSetup orig, LPC.Row self, bool addWIPIcons);
            public static event hook_FinishSetup FinishSetup { add => Hooks.Add(value); remove => Hooks.Remove(value); }
        }
    }

    public static class CharacterSelectController
    {
        public delegate void orig_Awake(CSC self);
        public delegate void hook_Awake(orig_Awake orig, CSC self);
        public static event hook_Awake Awake { add => Hooks.Add(value); remove => Hooks.Remove(value); }
        public delegate void orig_UpdateSurvivorInfoPanel(CSC self);
        public delegate void hook_UpdateSurvivorInfoPanel(orig_UpdateSurvivorInfoPanel orig, CSC self);
        public static event hook_UpdateSurvivorInfoPanel UpdateSurvivorInfoPanel { add => Hooks.Add(value); remove => Hooks.Remove(value); }
    }
}
