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
    public bool RemoveOnComplete;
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
            waitTimer -= Engine.DeltaTime;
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
                case SwapImmediately swap:
                    enumerators.Push(swap.Inner);
                    continue;
                case IEnumerator nested: enumerators.Push(nested); break;
            }
            return;
        }
        Active = false;
        if (RemoveOnComplete)
            RemoveSelf();
    }
}

/// <summary>Calls its action once, when its time is up, and goes.</summary>
public class Alarm : Component
{
    public Action OnComplete;
    public float TimeLeft;

    private Alarm(Action onComplete, float duration) : base(true, false)
    {
        OnComplete = onComplete;
        TimeLeft = duration;
    }

    /// <summary>Adds a started alarm to the entity and returns it.</summary>
    public static Alarm Set(Entity entity, float duration, Action onComplete)
    {
        Alarm alarm = new(onComplete, duration);
        entity.Add(alarm);
        return alarm;
    }

    public override void Update()
    {
        if ((TimeLeft -= Engine.DeltaTime) > 0f)
            return;
        OnComplete?.Invoke();
        RemoveSelf();
    }
}

/// <summary>Eases Percent from 0 to 1 over its duration, reporting each frame, then goes.</summary>
public class Tween : Component
{
    public enum TweenMode { Oneshot }

    public Action<Tween> OnUpdate;
    public Ease.Easer Easer;
    public float Duration, TimeLeft, Percent, Eased;

    private Tween() : base(false, false) { }

    public static Tween Create(TweenMode mode, Ease.Easer easer, float duration, bool start)
    {
        Tween tween = new() { Easer = easer, Duration = duration, TimeLeft = duration, Active = start };
        return tween;
    }

    public override void Update()
    {
        TimeLeft -= Engine.DeltaTime;
        Percent = 1f - Math.Max(0f, TimeLeft) / Duration;
        Eased = Easer?.Invoke(Percent) ?? Percent;
        OnUpdate?.Invoke(this);
        if (TimeLeft <= 0f)
            RemoveSelf();
    }
}

/// <summary>A damped oscillation of Value over its duration, reported each frame.</summary>
public class Wiggler : Component
{
    public float Value, Duration, Frequency, Timer;
    private readonly Action<float> onChange;

    private Wiggler(float duration, float frequency, Action<float> onChange) : base(false, false)
    {
        Duration = duration;
        Frequency = frequency;
        this.onChange = onChange;
    }

    public static Wiggler Create(float duration, float frequency, Action<float> onChange) => new(duration, frequency, onChange);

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
        if (percent >= 1f)
            Active = false;
    }
}

/// <summary>While on, Value is a random whole-pixel offset of -1..1, renewed every 0.05 s.</summary>
public class Shaker : Component
{
    public Vector2 Value;
    public float Timer;
    private bool on;
    private float interval;

    public Shaker(bool on = true) : base(true, false) => this.on = on;

    public Shaker ShakeFor(float seconds, bool removeOnFinish = false)
    {
        on = true;
        Timer = seconds;
        return this;
    }

    public override void Update()
    {
        if (on && Timer > 0f)
        {
            Timer -= Engine.DeltaTime;
            if (Timer <= 0f)
            {
                on = false;
                Value = Vector2.Zero;
                return;
            }
        }
        if (on && (interval -= Engine.DeltaTime) <= 0f)
        {
            interval = 0.05f;
            Value = new Vector2(Calc.Random.Next(-1, 2), Calc.Random.Next(-1, 2));
        }
    }
}
