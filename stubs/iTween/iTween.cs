// Stand-in for iTween (Bob Berkebile's tweening plugin): only the project's own addition, FloatInterp, with iTween's easing curves.
using System;

public class iTween
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad,
        easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart,
        easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine,
        easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc,
        linear, spring,
        easeInBounce, easeOutBounce, easeInOutBounce,
        easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic,
        punch
    }

    public static float FloatInterp(float from, float to, float t, EaseType ease)
    {
        return from + (to - from) * Ease(t, ease);
    }

    // Robert Penner's easing curves on 0..1, as iTween uses them.
    private static float Ease(float t, EaseType ease)
    {
        const float Back = 1.70158f, Pi = MathF.PI;
        switch (ease)
        {
            case EaseType.easeInQuad: return In(t, 2);
            case EaseType.easeOutQuad: return Out(t, 2);
            case EaseType.easeInOutQuad: return InOut(t, 2);
            case EaseType.easeInCubic: return In(t, 3);
            case EaseType.easeOutCubic: return Out(t, 3);
            case EaseType.easeInOutCubic: return InOut(t, 3);
            case EaseType.easeInQuart: return In(t, 4);
            case EaseType.easeOutQuart: return Out(t, 4);
            case EaseType.easeInOutQuart: return InOut(t, 4);
            case EaseType.easeInQuint: return In(t, 5);
            case EaseType.easeOutQuint: return Out(t, 5);
            case EaseType.easeInOutQuint: return InOut(t, 5);
            case EaseType.easeInSine: return 1f - MathF.Cos(t * Pi / 2f);
            case EaseType.easeOutSine: return MathF.Sin(t * Pi / 2f);
            case EaseType.easeInOutSine: return (1f - MathF.Cos(t * Pi)) / 2f;
            case EaseType.easeInExpo: return MathF.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return 1f - MathF.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo: return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, 10f - 20f * t)) / 2f;
            case EaseType.easeInCirc: return 1f - MathF.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
            case EaseType.easeInOutCirc: return t < 0.5f ? (1f - MathF.Sqrt(1f - 4f * t * t)) / 2f : (1f + MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f))) / 2f;
            // iTween clamps t to 0..1 before the spring curve, but this stub does not. A t above 1
            // makes Pow(1 - t, 2.2) NaN here.
            case EaseType.spring: return (MathF.Sin(t * Pi * (0.2f + 2.5f * t * t * t)) * MathF.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            case EaseType.easeInBounce: return 1f - Bounce(1f - t);
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case EaseType.easeInBack: return t * t * ((Back + 1f) * t - Back);
            case EaseType.easeOutBack: t -= 1f; return t * t * ((Back + 1f) * t + Back) + 1f;
            case EaseType.easeInOutBack:
                const float s = Back * 1.525f;
                t *= 2f;
                if (t < 1f)
                {
                    return t * t * ((s + 1f) * t - s) / 2f;
                }
                t -= 2f;
                return (t * t * ((s + 1f) * t + s) + 2f) / 2f;
            case EaseType.easeInElastic: return t <= 0f || t >= 1f ? t : -MathF.Pow(2f, 10f * (t - 1f)) * MathF.Sin((t - 1.075f) * 2f * Pi / 0.3f);
            case EaseType.easeOutElastic: return t <= 0f || t >= 1f ? t : MathF.Pow(2f, -10f * t) * MathF.Sin((t - 0.075f) * 2f * Pi / 0.3f) + 1f;
            case EaseType.easeInOutElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t;
                }
                t = 2f * t - 1f;
                float wave = MathF.Sin((t - 0.1125f) * 2f * Pi / 0.45f);
                return t < 0f ? -0.5f * MathF.Pow(2f, 10f * t) * wave : 0.5f * MathF.Pow(2f, -10f * t) * wave + 1f;
            case EaseType.punch: return t <= 0f || t >= 1f ? 0f : MathF.Pow(2f, -10f * t) * MathF.Sin(t * 2f * Pi / 0.3f);
            // linear lands here and returns t unclamped. iTween's linear uses Mathf.Lerp, which
            // clamps t to 0..1, so the two differ outside that range.
            default: return t;
        }
    }

    private static float In(float t, int power)
    {
        return MathF.Pow(t, power);
    }

    private static float Out(float t, int power)
    {
        return 1f - MathF.Pow(1f - t, power);
    }

    private static float InOut(float t, int power)
    {
        return t < 0.5f ? MathF.Pow(2f * t, power) / 2f : 1f - MathF.Pow(2f - 2f * t, power) / 2f;
    }

    private static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d)
        {
            return n * t * t;
        }
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return n * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return n * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
