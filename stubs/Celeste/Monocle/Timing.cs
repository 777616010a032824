// Stand-in for the engine's timed components: Coroutine, Alarm, Tween, Wiggler and Shaker.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>Yielded from a coroutine: the enumerator starts in the same frame instead of the next.</summary>
public class SwapImmediately
{
    public IEnumerator Inner;
    public SwapImmediately(IEnumerator inner) => Inner = inner;
}

/// <summary>
/// Runs an enumerator a step a frame: null waits a frame, a number waits that many seconds, an
/// enumerator runs nested from the next frame (SwapImmediately: at once).
/// </summary>
public class Coroutine : Component
{
    public bool Finished, RemoveOnComplete, UseRawDeltaTime;
    private readonly Stack<IEnumerator> enumerators = new();
    private float waitTimer;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
    {
        enumerators.Push(functionCall);
        RemoveOnComplete = removeOnComplete;
    }

    public override void Update()
    {
        if (waitTimer > 0f)
        {
            waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
            return;
        }
        while (enumerators.Count > 0)
        {
            IEnumerator now = enumerators.Peek();
            if (!now.MoveNext())
            {
                enumerators.Pop();
                continue;
            }
            switch (now.Current)
            {
                case int seconds: waitTimer = seconds; break;
                case float seconds: waitTimer = seconds; break;
                case double seconds: waitTimer = (float)seconds; break;
                case SwapImmediately swap:
                    enumerators.Push(swap.Inner);
                    continue;
                case IEnumerator nested: enumerators.Push(nested); break;
            }
            return;
        }
        Finished = true;
        Active = false;
        if (RemoveOnComplete)
            RemoveSelf();
    }
}

public class Alarm : Component
{
    public enum AlarmMode { Persist, Oneshot, Looping }

    public Action OnComplete;
    public AlarmMode Mode;
    public float Duration, TimeLeft;

    private Alarm(AlarmMode mode, Action onComplete, float duration) : base(true, false)
    {
        Mode = mode;
        OnComplete = onComplete;
        Duration = TimeLeft = duration;
    }

    /// <summary>Adds a started alarm to the entity and returns it.</summary>
    public static Alarm Set(Entity entity, float duration, Action onComplete, AlarmMode alarmMode = AlarmMode.Oneshot)
    {
        Alarm alarm = new(alarmMode, onComplete, duration);
        entity.Add(alarm);
        return alarm;
    }

    public override void Update()
    {
        TimeLeft -= Engine.DeltaTime;
        if (TimeLeft > 0f)
            return;
        OnComplete?.Invoke();
        if (Mode == AlarmMode.Looping)
            TimeLeft += Duration;
        else if (Mode == AlarmMode.Oneshot)
            RemoveSelf();
        else
            Active = false;
    }
}

public class Tween : Component
{
    public enum TweenMode { Persist, Oneshot, Looping, YoyoOneshot, YoyoLooping }

    public Action<Tween> OnUpdate, OnComplete, OnStart;
    public TweenMode Mode;
    public Ease.Easer Easer;
    public float Duration, TimeLeft, Percent, Eased;

    private Tween() : base(false, false) { }

    public static Tween Create(TweenMode mode, Ease.Easer easer = null, float duration = 1f, bool start = false)
    {
        Tween tween = new() { Mode = mode, Easer = easer, Duration = duration };
        if (start)
            tween.Start();
        return tween;
    }

    public void Start()
    {
        TimeLeft = Duration;
        Percent = Eased = 0f;
        Active = true;
        OnStart?.Invoke(this);
    }

    public override void Update()
    {
        TimeLeft -= Engine.DeltaTime;
        Percent = Math.Max(0f, TimeLeft) / Duration;
        Percent = 1f - Percent;
        Eased = Easer?.Invoke(Percent) ?? Percent;
        OnUpdate?.Invoke(this);
        if (TimeLeft > 0f)
            return;
        OnComplete?.Invoke(this);
        if (Mode == TweenMode.Looping)
            Start();
        else if (Mode == TweenMode.Oneshot)
            RemoveSelf();
        else
            Active = false;
    }
}

/// <summary>A damped oscillation of Value over its duration, reported each frame.</summary>
public class Wiggler : Component
{
    public float Value, Duration, Frequency, Timer;
    public bool RemoveSelfOnFinish;
    private readonly Action<float> onChange;

    private Wiggler(float duration, float frequency, Action<float> onChange) : base(false, false)
    {
        Duration = duration;
        Frequency = frequency;
        this.onChange = onChange;
    }

    public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
    {
        Wiggler wiggler = new(duration, frequency, onChange) { RemoveSelfOnFinish = removeSelfOnFinish };
        if (start)
            wiggler.Start();
        return wiggler;
    }

    public void Start()
    {
        Timer = 0f;
        Active = true;
    }

    public override void Update()
    {
        Timer += Engine.DeltaTime;
        float percent = Math.Min(1f, Timer / Duration);
        Value = MathF.Sin(Timer * Frequency * MathF.PI * 2f) * (1f - percent);
        onChange?.Invoke(Value);
        if (percent < 1f)
            return;
        Active = false;
        if (RemoveSelfOnFinish)
            RemoveSelf();
    }
}

/// <summary>While on, Value is a random whole-pixel offset of -1..1, renewed every 0.05 s.</summary>
public class Shaker : Component
{
    public Vector2 Value;
    public float Timer;
    public bool RemoveOnFinish;
    public Action<Vector2> OnShake;
    private bool on;
    private float interval;

    public Shaker(bool on = true, Action<Vector2> onShake = null) : base(true, false)
    {
        this.on = on;
        OnShake = onShake;
    }

    public bool On
    {
        get => on;
        set
        {
            on = value;
            if (!on)
            {
                Timer = 0f;
                Value = Vector2.Zero;
                OnShake?.Invoke(Value);
            }
        }
    }

    public Shaker ShakeFor(float seconds, bool removeOnFinish)
    {
        on = true;
        Timer = seconds;
        RemoveOnFinish = removeOnFinish;
        return this;
    }

    public Shaker ShakeFor(float seconds) => ShakeFor(seconds, false);

    public override void Update()
    {
        if (on && Timer > 0f)
        {
            Timer -= Engine.DeltaTime;
            if (Timer <= 0f)
            {
                On = false;
                if (RemoveOnFinish)
                    RemoveSelf();
                return;
            }
        }
        if (on && (interval -= Engine.DeltaTime) <= 0f)
        {
            interval = 0.05f;
            Value = new Vector2(Calc.Random.Next(-1, 2), Calc.Random.Next(-1, 2));
            OnShake?.Invoke(Value);
        }
    }
}
