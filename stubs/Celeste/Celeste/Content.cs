// Stand-in for the game's content and presentation: GFX, Dialog, text, menus, sound (printed) and the light/bloom/tile components (kept, not drawn).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Monocle;

namespace FMOD.Studio
{
    public class EventInstance
    {
        public float Pitch = 1f;

        /// <summary>
        /// Only the field changes in this stub and nothing is returned, unlike FMOD's
        /// EventInstance, whose setPitch changes the pitch of the playing sound and returns a
        /// result code.
        /// </summary>
        public void setPitch(float pitch) => Pitch = pitch;
    }
}

namespace Celeste
{
    using FMOD.Studio;

    public static class GFX
    {
        public static Atlas Game = new();
        public static SpriteBank SpriteBank = new(Game);
        public static Autotiler FGAutotiler = new();

        /// <summary>Reads a content folder laid out as the mod loader expects: atlases, sprites and dialog.</summary>
        public static void Load(string root)
        {
            Game.AddFolder(Path.Combine(root, "Graphics", "Atlases", "Gameplay"));
            SpriteBank.AddFile(Path.Combine(root, "Graphics", "Sprites.xml"));
            Dialog.AddFile(Path.Combine(root, "Dialog", "English.txt"));
        }
    }

    public static class Dialog
    {
        private static readonly Dictionary<string, string> lines = new(StringComparer.OrdinalIgnoreCase);

        public static void AddFile(string file)
        {
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
                if (!line.StartsWith('#') && line.IndexOf('=') is int at && at > 0)
                    lines[line[..at].Trim()] = line[(at + 1)..].Trim();
        }

        public static string Clean(string name) => lines.TryGetValue(name, out string text) ? text : "[" + name + "]";
    }

    /// <summary>Text is not rendered: what is drawn in a frame is collected for the host to print.</summary>
    public static class ActiveFont
    {
        public static List<string> DrawnThisFrame = new();

        public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) =>
            DrawnThisFrame.Add(text);
    }

    public class TextMenu : Entity
    {
        public class Item { }

        public class Button : Item
        {
            public string Label;
            public Action OnPressed;

            public Button(string label) => Label = label;
        }

        public List<Item> Items = new();
        public Action OnCancel;

        public TextMenu Add(Item item)
        {
            Items.Add(item);
            return this;
        }

        public TextMenu Insert(int index, Item item)
        {
            Items.Insert(index, item);
            return this;
        }
    }

    /// <summary>Sound is not played: each event is printed.</summary>
    public static class Audio
    {
        public static EventInstance Play(string path)
        {
            Host.Print("sound " + path);
            return new EventInstance();
        }

        /// <summary>
        /// The position is ignored in this stub and the event is played as a plain one, unlike the
        /// game's Audio, which places the sound at that point.
        /// </summary>
        public static EventInstance Play(string path, Vector2 position) => Play(path);

        public static void SetMusicParam(string path, float value) => Host.Print($"music param {path} = {value}");
    }

    public static class SFX
    {
        public static string EventnameByHandle(string handle) => handle;
    }

    public class SoundSource : Component
    {
        public string EventName;
        public bool Playing;

        public SoundSource() : base(true, false) { }
        public SoundSource(string path) : this() => Play(path);

        /// <summary>
        /// In this stub param and value are ignored and Stop's allowFadeout does nothing, unlike
        /// the game's SoundSource, which sets the parameter on the started event and can let it
        /// fade out.
        /// </summary>
        public SoundSource Play(string path, string param = null, float value = 0f)
        {
            Stop();
            EventName = path;
            Playing = true;
            Audio.Play(path);
            return this;
        }

        public SoundSource Stop(bool allowFadeout = true)
        {
            if (Playing)
                Host.Print("sound stopped " + EventName);
            Playing = false;
            return this;
        }

        public override void EntityRemoved(Scene scene) => Stop();
        public override void Removed(Entity entity)
        {
            Stop();
            base.Removed(entity);
        }
    }

    public class VertexLight : Component
    {
        public Color Color;
        public Vector2 Position;
        public float Alpha, startRadius, endRadius;
        public int MeshBuilds;

        public VertexLight(Color color, float alpha, int startFade, int endFade) : base(false, false)
        {
            Color = color;
            Alpha = alpha;
            startRadius = startFade;
            endRadius = endFade;
        }

        /// <summary>The stand-in builds no light mesh: it counts the rebuilds asked for.</summary>
        public void HandleGraphicsReset() => MeshBuilds++;
    }

    public class BloomPoint : Component
    {
        public Vector2 Position;
        public float Alpha, Radius;

        public BloomPoint(float alpha, float radius) : base(false, true)
        {
            Alpha = alpha;
            Radius = radius;
        }
    }

    public class LightOcclude : Component
    {
        public float Alpha;

        public LightOcclude(float alpha = 1f) : base(false, false) => Alpha = alpha;
    }

    public class DisplacementRenderHook : Component
    {
        public Action RenderDisplacement;

        public DisplacementRenderHook(Action render) : base(false, true) => RenderDisplacement = render;
    }

    /// <summary>Called by the host before each frame's render.</summary>
    public class BeforeRenderHook : Component
    {
        public Action Callback;

        public BeforeRenderHook(Action callback) : base(false, true) => Callback = callback;
    }

    /// <summary>Tiles are not drawn: a grid keeps its size in tiles.</summary>
    public class TileGrid : Component
    {
        public int Columns, Rows;

        public TileGrid(int columns, int rows) : base(false, true)
        {
            Columns = columns;
            Rows = rows;
        }
    }

    public class TileInterceptor : Component
    {
        public TileInterceptor(TileGrid grid, bool highPriority) : base(false, false) { }
    }

    public class Autotiler
    {
        public class Generated
        {
            public TileGrid TileGrid;
        }

        public Generated GenerateBox(char tiletype, int tilesX, int tilesY) => new() { TileGrid = new TileGrid(tilesX, tilesY) };
    }
}
