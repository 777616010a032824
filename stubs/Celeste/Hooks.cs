// Stand-in for the generated hook events (On.Celeste.*, IL.Celeste.*): the last hook added runs first and calls the next through orig.
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using MonoMod.Utils;

namespace On.Celeste
{
    using global::Celeste;

    public static class Player
    {
        public delegate PlayerDeadBody orig_Die(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
        public delegate PlayerDeadBody hook_Die(orig_Die orig, global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
        private static readonly List<hook_Die> die = new();
        /// <summary>
        /// Adding a hook here only stores it in the list, and the chain runs only when InvokeDie is
        /// called; in MonoMod the event installs a detour on the method itself, so every call to it
        /// goes through the hooks.
        /// </summary>
        public static event hook_Die Die { add => die.Add(value); remove => die.Remove(value); }

        internal static PlayerDeadBody InvokeDie(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) =>
            CallDie(die.Count - 1)(self, direction, evenIfInvincible, registerDeathInStats);

        private static orig_Die CallDie(int i) => i < 0 ? (s, d, e, r) => s.orig_Die(d, e, r) : (s, d, e, r) => die[i](CallDie(i - 1), s, d, e, r);
    }

    public static class SurfaceIndex
    {
        public delegate string orig_GetPathFromIndex(int key);
        public delegate string hook_GetPathFromIndex(orig_GetPathFromIndex orig, int key);
        private static readonly List<hook_GetPathFromIndex> hooks = new();
        public static event hook_GetPathFromIndex GetPathFromIndex { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static string InvokeGetPathFromIndex(int key) => Call(hooks.Count - 1)(key);

        private static orig_GetPathFromIndex Call(int i) => i < 0 ? global::Celeste.SurfaceIndex.orig_GetPathFromIndex : key => hooks[i](Call(i - 1), key);
    }

    public static class Spring
    {
        public delegate void orig_ctor_Vector2_Orientations_bool(global::Celeste.Spring self, Vector2 position, global::Celeste.Spring.Orientations orientation, bool playerCanUse);
        public delegate void hook_ctor_Vector2_Orientations_bool(orig_ctor_Vector2_Orientations_bool orig, global::Celeste.Spring self, Vector2 position, global::Celeste.Spring.Orientations orientation, bool playerCanUse);
        private static readonly List<hook_ctor_Vector2_Orientations_bool> hooks = new();
        public static event hook_ctor_Vector2_Orientations_bool ctor_Vector2_Orientations_bool { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void InvokeCtor(global::Celeste.Spring self, Vector2 position, global::Celeste.Spring.Orientations orientation, bool playerCanUse) =>
            Call(hooks.Count - 1)(self, position, orientation, playerCanUse);

        private static orig_ctor_Vector2_Orientations_bool Call(int i) => i < 0 ? (s, p, o, u) => s.orig_ctor(p, o, u) : (s, p, o, u) => hooks[i](Call(i - 1), s, p, o, u);
    }

    public static class TouchSwitch
    {
        public delegate void orig_ctor_Vector2(global::Celeste.TouchSwitch self, Vector2 position);
        public delegate void hook_ctor_Vector2(orig_ctor_Vector2 orig, global::Celeste.TouchSwitch self, Vector2 position);
        private static readonly List<hook_ctor_Vector2> hooks = new();
        public static event hook_ctor_Vector2 ctor_Vector2 { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void InvokeCtor(global::Celeste.TouchSwitch self, Vector2 position) => Call(hooks.Count - 1)(self, position);

        private static orig_ctor_Vector2 Call(int i) => i < 0 ? (s, p) => s.orig_ctor(p) : (s, p) => hooks[i](Call(i - 1), s, p);
    }

    public static class PlayerSprite
    {
        public delegate void orig_CreateFramesMetadata(string id);
        public delegate void hook_CreateFramesMetadata(orig_CreateFramesMetadata orig, string id);
        private static readonly List<hook_CreateFramesMetadata> hooks = new();
        public static event hook_CreateFramesMetadata CreateFramesMetadata { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void InvokeCreateFramesMetadata(string id) => Call(hooks.Count - 1)(id);

        private static orig_CreateFramesMetadata Call(int i) => i < 0 ? global::Celeste.PlayerSprite.orig_CreateFramesMetadata : id => hooks[i](Call(i - 1), id);
    }
}

namespace IL.Celeste
{
    /// <summary>Each change of the manipulators re-reads the original body, runs them all on it in order and compiles the result.</summary>
    public static class ResortMirror
    {
        private static readonly List<ILContext.Manipulator> manipulators = new();
        private static MethodInfo edited;

        /// <summary>
        /// Here the edited body runs only through Invoke, by reflection; a MonoMod IL hook replaces
        /// the method's body in place, so every call runs the edited code.
        /// </summary>
        public static event ILContext.Manipulator BeforeRender
        {
            add { manipulators.Add(value); Rebuild(); }
            remove { manipulators.Remove(value); Rebuild(); }
        }

        private static void Rebuild()
        {
            edited = null;
            if (manipulators.Count == 0)
                return;
            DynamicMethodDefinition definition = new(typeof(global::Celeste.ResortMirror).GetMethod(nameof(global::Celeste.ResortMirror.orig_BeforeRender)));
            foreach (ILContext.Manipulator manipulator in manipulators)
                new ILContext(definition.Definition).Invoke(manipulator);
            edited = definition.Generate();
        }

        internal static void Invoke(global::Celeste.ResortMirror self)
        {
            if (edited == null)
                self.orig_BeforeRender();
            else
                try
                {
                    edited.Invoke(null, new object[] { self });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
                }
        }
    }
}
