// Stand-in for the engine's textures, atlas, images and sprites: sizes and animation timing are real, drawing is not rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class MTexture
{
    public string AtlasPath;
    public Rectangle ClipRect;

    public MTexture(int width, int height) => ClipRect = new Rectangle(0, 0, width, height);
    public MTexture(string atlasPath, int width, int height) : this(width, height) => AtlasPath = atlasPath;

    public int Width => ClipRect.Width;
    public int Height => ClipRect.Height;

    public MTexture GetSubtexture(int x, int y, int width, int height) =>
        new(AtlasPath, width, height) { ClipRect = new Rectangle(ClipRect.X + x, ClipRect.Y + y, width, height) };
    public MTexture GetSubtexture(Rectangle rect) => GetSubtexture(rect.X, rect.Y, rect.Width, rect.Height);

    public void Draw(Vector2 position, Vector2 origin, Color color) { }
    public void DrawCentered(Vector2 position, Color color) { }
    public void DrawCentered(Vector2 position, Color color, float scale) { }
    public void DrawCentered(Vector2 position, Color color, Vector2 scale) { }
}

/// <summary>Textures by path, read from the PNGs of Graphics/Atlases/&lt;name&gt;/ (only their sizes).</summary>
public class Atlas
{
    public Dictionary<string, MTexture> Textures = new(StringComparer.OrdinalIgnoreCase);

    public MTexture this[string id] => Textures.TryGetValue(id, out MTexture texture) ? texture
        : throw new KeyNotFoundException("No texture " + id + " in the atlas");

    /// <summary>The numbered textures path00, path01, ... in order.</summary>
    public List<MTexture> GetAtlasSubtextures(string path)
    {
        List<MTexture> list = new();
        for (int i = 0; Textures.TryGetValue(path + i.ToString("00"), out MTexture texture); i++)
            list.Add(texture);
        return list;
    }

    public void AddFolder(string root)
    {
        if (!Directory.Exists(root))
            return;
        foreach (string file in Directory.GetFiles(root, "*.png", SearchOption.AllDirectories))
        {
            string id = Path.GetRelativePath(root, file)[..^4].Replace('\\', '/');
            using BinaryReader reader = new(File.OpenRead(file));
            reader.ReadBytes(16);
            int width = ReadBigEndian(reader), height = ReadBigEndian(reader);
            Textures[id] = new MTexture(id, width, height);
        }
    }

    private static int ReadBigEndian(BinaryReader reader)
    {
        byte[] b = reader.ReadBytes(4);
        return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
    }
}

public class Image : Component
{
    public MTexture Texture;
    public Vector2 Position, Origin, Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;

    public Image(MTexture texture) : base(false, true) => Texture = texture;
    public Image(MTexture texture, bool active) : base(active, true) => Texture = texture;

    public float Width => Texture?.Width ?? 0;
    public float Height => Texture?.Height ?? 0;

    public Image CenterOrigin()
    {
        Origin = new Vector2(Width / 2f, Height / 2f);
        return this;
    }

    public override string ToString() => $"{GetType().Name} {Texture?.AtlasPath} {Color}";
}

/// <summary>An image that plays named animations of atlas frames at their delay times.</summary>
public class Sprite : Image
{
    public class Animation
    {
        public float Delay;
        public MTexture[] Frames;
        /// <summary>
        /// This is a single id here. In Monocle, Goto is a Chooser&lt;string&gt; that can pick
        /// among several weighted ids. A goto attribute listing more than one id would be passed
        /// whole to Play in this stub, and Play then throws.
        /// </summary>
        public string Goto;
    }

    public Dictionary<string, Animation> animations = new(StringComparer.OrdinalIgnoreCase);
    public Action<string> OnFrameChange, OnLastFrame;
    public float Rate = 1f;
    public string CurrentAnimationID = "";
    public int CurrentAnimationFrame;
    public bool Animating;
    private readonly Atlas atlas;
    private readonly string path;
    private Animation current;
    private float animationTimer;

    public Sprite(Atlas atlas, string path) : base(null, true)
    {
        this.atlas = atlas;
        this.path = path;
    }

    public Dictionary<string, Animation> Animations => animations;
    public int CurrentAnimationTotalFrames => current?.Frames.Length ?? 0;
    public bool FlipX
    {
        get => Scale.X < 0f;
        set => Scale.X = value ? -Math.Abs(Scale.X) : Math.Abs(Scale.X);
    }

    public void AddLoop(string id, string path, float delay, params int[] frames) => Add(id, path, delay, id, frames);

    public void Add(string id, string path, float delay, string into, params int[] frames)
    {
        List<MTexture> all = atlas.GetAtlasSubtextures(this.path + path);
        animations[id] = new Animation { Delay = delay, Goto = into, Frames = frames.Length == 0 ? all.ToArray() : frames.Select(i => all[i]).ToArray() };
    }

    public void Play(string id, bool restart = false, bool randomizeFrame = false)
    {
        if (CurrentAnimationID == id && !restart)
            return;
        if (!animations.TryGetValue(id, out Animation animation))
            throw new Exception("No animation " + id + " in the sprite");
        CurrentAnimationID = id;
        current = animation;
        Animating = animation.Delay > 0f;
        animationTimer = 0f;
        SetFrame(randomizeFrame ? Calc.Random.Next(animation.Frames.Length) : 0);
    }

    public void SetAnimationFrame(int frame)
    {
        animationTimer = 0f;
        SetFrame(frame % current.Frames.Length);
    }

    private void SetFrame(int frame)
    {
        CurrentAnimationFrame = frame;
        Texture = current.Frames.Length > 0 ? current.Frames[frame] : null;
        OnFrameChange?.Invoke(CurrentAnimationID);
    }

    public override void Update()
    {
        if (!Animating || current == null)
            return;
        animationTimer += Engine.DeltaTime * Rate;
        if (animationTimer < current.Delay)
            return;
        animationTimer -= current.Delay;
        if (CurrentAnimationFrame + 1 < current.Frames.Length)
        {
            SetFrame(CurrentAnimationFrame + 1);
            return;
        }
        string id = CurrentAnimationID;
        OnLastFrame?.Invoke(id);
        if (CurrentAnimationID != id)
            return;
        if (current.Goto == id)
            SetFrame(0);
        else if (current.Goto != null)
            Play(current.Goto);
        else
            Animating = false;
    }

    /// <summary>A sprite with the same animations (the dictionary is copied).</summary>
    public Sprite CreateClone()
    {
        Sprite clone = new(atlas, path);
        foreach (var (id, animation) in animations)
            clone.animations[id] = animation;
        return clone;
    }
}

public class SpriteData
{
    public Sprite Sprite;
    public string Start;
}

/// <summary>Sprites by id, read from Graphics/Sprites.xml files.</summary>
public class SpriteBank
{
    public Dictionary<string, SpriteData> SpriteData = new(StringComparer.OrdinalIgnoreCase);
    public Atlas Atlas;

    public SpriteBank(Atlas atlas) => Atlas = atlas;

    public Sprite Create(string id)
    {
        SpriteData data = SpriteData[id];
        Sprite sprite = data.Sprite.CreateClone();
        if (data.Start != null)
            sprite.Play(data.Start);
        return sprite;
    }

    public void AddFile(string file)
    {
        if (!File.Exists(file))
            return;
        foreach (System.Xml.Linq.XElement element in System.Xml.Linq.XDocument.Load(file).Root.Elements())
        {
            Sprite sprite = new(Atlas, (string)element.Attribute("path") ?? "");
            foreach (System.Xml.Linq.XElement anim in element.Elements().Where(e => e.Name == "Loop" || e.Name == "Anim"))
            {
                string animId = (string)anim.Attribute("id");
                string into = anim.Name == "Loop" ? animId : (string)anim.Attribute("goto");
                sprite.Add(animId, (string)anim.Attribute("path") ?? "", (float?)anim.Attribute("delay") ?? 0f, into, ParseFrames((string)anim.Attribute("frames")));
            }
            SpriteData[element.Name.LocalName] = new SpriteData { Sprite = sprite, Start = (string)element.Attribute("start") };
        }
    }

    /// <summary>
    /// Only plain numbers and a-b ranges are read here. Monocle's frame lists also accept a*n to
    /// repeat frame a n times, and such a part makes int.Parse throw in this stub.
    /// </summary>
    private static int[] ParseFrames(string frames) => string.IsNullOrEmpty(frames) ? Array.Empty<int>()
        : frames.Split(',').SelectMany(part => part.Contains('-')
            ? Enumerable.Range(int.Parse(part.Split('-')[0]), int.Parse(part.Split('-')[1]) - int.Parse(part.Split('-')[0]) + 1)
            : new[] { int.Parse(part) }).ToArray();
}
