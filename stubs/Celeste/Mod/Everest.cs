// Stand-in for the mod loader's module base types, logger, events and entity attributes.
using System;
using System.Collections.Generic;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;

        public abstract void Load();
        public abstract void Unload();
        public virtual void LoadContent(bool firstLoad) { }
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    /// <summary>Prints a line when its level is at or above the level set for its tag; a tag with none set prints every level.</summary>
    public static class Logger
    {
        private static readonly Dictionary<string, LogLevel> levels = new();

        public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;

        public static void Log(LogLevel level, string tag, string message)
        {
            if (!levels.TryGetValue(tag, out LogLevel minimum) || level >= minimum)
                Host.Print($"[{level}] {tag}: {message}");
        }

        public static void Debug(string tag, string message) => Log(LogLevel.Debug, tag, message);
        public static void Error(string tag, string message) => Log(LogLevel.Error, tag, message);
    }

    public static class Everest
    {
        public static class Events
        {
            public static class Level
            {
                public delegate void CreatePauseMenuButtonsHandler(global::Celeste.Level level, TextMenu menu, bool minimal);
                public static event CreatePauseMenuButtonsHandler OnCreatePauseMenuButtons;

                internal static void CreatePauseMenuButtons(global::Celeste.Level level, TextMenu menu, bool minimal) =>
                    OnCreatePauseMenuButtons?.Invoke(level, menu, minimal);
            }

            public static class EventTrigger
            {
                public delegate bool TriggerEventHandler(global::Celeste.EventTrigger trigger, Player player, string eventID);
                public static event TriggerEventHandler OnEventTrigger;

                /// <summary>Asks every handler; true when one of them took the event.</summary>
                internal static bool TriggerEvent(global::Celeste.EventTrigger trigger, Player player, string eventID)
                {
                    bool handled = false;
                    foreach (TriggerEventHandler handler in OnEventTrigger?.GetInvocationList() ?? Array.Empty<Delegate>())
                        handled |= handler(trigger, player, eventID);
                    return handled;
                }
            }
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEventAttribute : Attribute
    {
        /// <summary>
        /// The ids are dropped here; Everest's CustomEventAttribute keeps them in its IDs field.
        /// </summary>
        public CustomEventAttribute(params string[] ids) { }
    }
}

namespace Celeste.Mod.Helpers
{
    public class AssetReloadHelper : Monocle.Scene
    {
        public static Monocle.Scene ReturnToScene;
    }
}
