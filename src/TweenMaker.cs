/*
 * Builds preconfigured NGUI tweeners for UI transitions. Most public factories start a position,
 * scale, alpha or color tween on the given object through the tween's Begin call. They then
 * override its start or end value, delay, easing method and time-scale handling, and return it so
 * the caller can adjust it further. The ease helpers reshape a tweener's animation curve in place:
 * they replace or add keys, mostly built by createKeyframe. No state is kept between calls, and
 * ApplyTutorialTexture chains tweens through one-shot finish callbacks before deactivating its
 * object.
 */
using UnityEngine;

/// <summary>
/// UI에 들어가는 각종 Tween Animation Utility.
/// </summary>
public class TweenMaker
{
    /// <summary>
    /// Used as a 0.3 s duration for the alpha and button tweens, and also as the 0.3 start scale in
    /// PopInner.
    /// </summary>
    private const float ALPHA_TWEEN_SPEED = 0.3f;
    public const float POSITION_TWEEN_SPEED = 0.6f;
    /// <summary>
    /// Vertical offsets added to the y of the target position: the negative one is PanelInner's
    /// default range, the positive one PanelOuter's.
    /// </summary>
    public const float POSITION_TWEEN_RANGE_REVERSE = -1500f;
    public const float POSITION_TWEEN_RANGE = 1500f;

    /// <summary>
    /// Expects the curve to already hold keys at index 0 and at its last index, since MoveKey
    /// replaces them while AddKey inserts between them. The values swing 1.06, 0.95, 1.03, 0.98,
    /// 1.005 around 1 before ending at 1.00161, which gives the overshoot-and-settle bounce.
    /// </summary>
    public static void easeElasticOut(AnimationCurve curve)
    {
        curve.MoveKey(0, createKeyframe(0f, 0.001610279f, 3.928483f, 3.928483f, 10));
        curve.AddKey(createKeyframe(0.2695788f, 1.060646f, 0f, 0f, 0));
        curve.AddKey(createKeyframe(0.4179266f, 0.9500823f, 0f, 0f, 0));
        curve.AddKey(createKeyframe(0.5652968f, 1.029231f, 0f, 0f, 0));
        curve.AddKey(createKeyframe(0.7100141f, 0.9794687f, 0.3733282f, 0.3733282f, 0));
        curve.AddKey(createKeyframe(0.8421234f, 1.004973f, -0.3266788f, -0.3266788f, 0));
        curve.MoveKey(curve.length - 1, createKeyframe(1f, 1.00161f, -0.02129927f, -0.02129927f, 10));
    }

    /// <summary>
    /// The keys crowd near time 0 with values under 0.004, reach only 0.418 at time 0.796 and then
    /// climb to 1, so most of the motion happens at the end.
    /// </summary>
    public static void easeBackIn(AnimationCurve curve)
    {
        curve.MoveKey(0, createKeyframe(-0.001216694f, 0.0038989f, 0.7546263f, 0.7546263f, 0));
        curve.AddKey(createKeyframe(0f, 0f, -0.3490381f, -0.3490381f, 10));
        curve.AddKey(createKeyframe(0.001180637f, 0.00295918f, -4.065368f, -4.065368f, 0));
        curve.AddKey(createKeyframe(0.001467776f, 0.00179262f, -0.2523455f, -0.2523455f, 0));
        curve.AddKey(createKeyframe(0.7960491f, 0.4184352f, 2.327213f, 2.327213f, 0));
        curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 2.851494f, 2.851494f, 10));
    }

    /// <summary>
    /// Rises fast to 0.916 by time 0.37 and overshoots to 1.047 at 0.66. The key added at time
    /// 1.001101 becomes the last key, and MoveKey then pulls it back to (1, 1) with flat tangents.
    /// </summary>
    public static void easeBackOut(AnimationCurve curve)
    {
        curve.MoveKey(0, createKeyframe(0f, 0f, 3.407159f, 3.407159f, 0));
        curve.AddKey(createKeyframe(0.3729719f, 0.9164931f, 1.123705f, 1.123705f, 0));
        curve.AddKey(createKeyframe(0.6599169f, 1.047673f, 0f, 0f, 0));
        curve.AddKey(createKeyframe(1.001101f, 1.000056f, 0f, 0f, 0));
        curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0f, 0f, 0));
    }

    /// <summary>
    /// Flat tangents at both ends and a steep middle: progress goes from 0.21 at time 0.4 to 0.787
    /// at time 0.6.
    /// </summary>
    public static void easeCubicInOut(AnimationCurve curve)
    {
        curve.MoveKey(0, createKeyframe(0f, 0f, 0f, 0f, 0));
        curve.AddKey(createKeyframe(0.4001361f, 0.2100957f, 1.585482f, 1.585482f, 0));
        curve.AddKey(createKeyframe(0.60114f, 0.7868699f, 1.677561f, 1.677561f, 0));
        curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0f, 0f, 0));
    }

    /// <summary>
    /// Only adds keys and leaves the curve's existing end keys as they are. AddKey keeps keys
    /// sorted by time, so the call order does not matter: the curve reads 0.02 at 0.2, 0.2 at 0.65
    /// and 0.65 at 0.9.
    /// </summary>
    public static void easeStrongIn(AnimationCurve curve)
    {
        curve.AddKey(new Keyframe(0.9f, 0.65f));
        curve.AddKey(new Keyframe(0.65f, 0.19999999f));
        curve.AddKey(new Keyframe(0.19999999f, 0.01999998f));
    }

    /// <summary>
    /// A fast start, with 0.35 reached at time 0.1 and 0.8 at 0.3, followed by a shallow approach
    /// to the replaced end key at (1, 1).
    /// </summary>
    public static void easeStrongOut(AnimationCurve curve)
    {
        curve.AddKey(new Keyframe(0.1f, 0.35f));
        curve.AddKey(new Keyframe(0.3f, 0.8f));
        curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0.07f, 0.07f, 0));
    }

    /// <summary>
    /// Tweens from POSITION to POSITION shifted by range on y. With POSITION y = 0 and the default
    /// range of -1500, the tween runs from 0 to -1500 over 0.6 s.
    /// </summary>
    public static TweenPosition PanelInner(GameObject obj, Vector3 POSITION, float range = POSITION_TWEEN_RANGE_REVERSE)
    {
        TweenPosition tp = TweenPosition.Begin(obj, POSITION_TWEEN_SPEED, POSITION);

        // Setting this after Begin places the object at POSITION immediately, which matches the
        // tween's start value.
        obj.transform.localPosition = POSITION;

        Vector3 tweenFrom = new Vector3(POSITION.x, POSITION.y + range, POSITION.z);

        tp.from = POSITION;
        tp.to = tweenFrom;

        tp.delay = 0.0f;
        tp.method = UITweener.Method.Linear;
        tp.ignoreTimeScale = false;

        easeStrongOut(tp.animationCurve);

        return tp;
    }

    /// <summary>
    /// Does not move the object first. With the default range of +1500, y runs from POSITION.y to
    /// POSITION.y + 1500, shaped by EaseIn and the strong-in curve.
    /// </summary>
    public static TweenPosition PanelOuter(GameObject obj, Vector3 POSITION, float range = POSITION_TWEEN_RANGE)
    {
        TweenPosition tp = TweenPosition.Begin(obj, POSITION_TWEEN_SPEED, POSITION);
        Vector3 tweenFrom = new Vector3(POSITION.x, POSITION.y + range, POSITION.z);

        tp.from = POSITION;
        tp.to = tweenFrom;

        tp.delay = 0.0f;
        tp.method = UITweener.Method.EaseIn;
        tp.ignoreTimeScale = false;

        easeStrongIn(tp.animationCurve);

        return tp;
    }

    /// <summary>
    /// Grows from a scale of 0.3 in x and y to 1 over duration, with the elastic curve adding the
    /// bounce.
    /// </summary>
    public static TweenScale PopInner(GameObject obj, float duration = 0.5f)
    {
        TweenScale ts = TweenScale.Begin(obj, duration, Vector3.one);
        ts.from = new Vector3(ALPHA_TWEEN_SPEED, ALPHA_TWEEN_SPEED, 1.00f);

        ts.delay = 0.0f;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeElasticOut(ts.animationCurve);

        return ts;
    }

    /// <summary>
    /// Shrinks every axis, z included, from 1 to 0. No custom curve is applied, so only EaseIn
    /// shapes the motion.
    /// </summary>
    public static TweenScale PopOuter(GameObject obj, float duration = 0.5f)
    {
        TweenScale ts = TweenScale.Begin(obj, duration, Vector3.zero);
        ts.from = Vector3.one;

        ts.delay = 0.0f;
        ts.method = UITweener.Method.EaseIn;
        ts.ignoreTimeScale = false;

        return ts;
    }

    /// <summary>
    /// Writes the start alpha into the widget's color before returning, so the widget shows from at
    /// once. The duration is fixed at 0.3 s.
    /// </summary>
    public static TweenAlpha BackgroundInner(UIWidget obj, float from = 0.0f, float to = 1.0f)
    {
        TweenAlpha ta = TweenAlpha.Begin(obj.gameObject, ALPHA_TWEEN_SPEED, to);
        Color color = obj.color;
        color.a = from;
        obj.color = color;

        // Applies the start alpha through the tween as well as through the color.
        ta.value = from;

        ta.delay = 0.0f;
        ta.method = UITweener.Method.Linear;
        ta.ignoreTimeScale = false;

        return ta;
    }

    /// <summary>
    /// Unlike BackgroundInner, it leaves the widget color alone and sets only the tween's value.
    /// </summary>
    public static TweenAlpha BackgroundOuter(UIWidget obj, float from = 1.0f, float to = 0.0f)
    {
        TweenAlpha ta = TweenAlpha.Begin(obj.gameObject, ALPHA_TWEEN_SPEED, to);
        ta.value = from;

        ta.delay = 0.0f;
        ta.method = UITweener.Method.Linear;
        ta.ignoreTimeScale = false;

        return ta;
    }

    public static TweenScale ButtonPress(GameObject obj)
    {
        // Scales down from 1 toward 0.9 in x and y over 0.3 s with the elastic curve.
        TweenScale ts = TweenScale.Begin(obj, ALPHA_TWEEN_SPEED, new Vector3(0.9f, 0.9f));
        ts.from = Vector3.one;

        ts.delay = 0.0f;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeElasticOut(ts.animationCurve);

        return ts;
    }

    public static TweenScale ButtonClick(GameObject obj)
    {
        // Scales up from 0.8 to 1 over 0.3 s with the elastic curve.
        TweenScale ts = TweenScale.Begin(obj, ALPHA_TWEEN_SPEED, Vector3.one);
        ts.from = new Vector3(0.8f, 0.8f, 1.00f);

        ts.delay = 0.0f;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeElasticOut(ts.animationCurve);

        return ts;
    }

    /// <summary>
    /// Shrinks from scale (default 2) down to 1 over 0.6 s; with scale 2 the elastic curve
    /// overshoots around 1 before it settles.
    /// </summary>
    public static TweenScale InGameComboInner(GameObject obj, float scale = 2f)
    {
        TweenScale ts = TweenScale.Begin(obj, 0.6f, new Vector3(1f, 1f, 1f));
        ts.from = new Vector3(scale, scale, 1f);

        ts.delay = 0.0f;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeElasticOut(ts.animationCurve);

        return ts;
    }

    /// <summary>
    /// Rises from the origin to y 60 over 0.2 s after a 0.5 s wait. This is the same timing as
    /// InGameComboOuterAlpha, so if both start together the object drifts up and fades in step.
    /// </summary>
    public static TweenPosition InGameComboOuterPosition(GameObject obj)
    {
        TweenPosition tp = TweenPosition.Begin(obj, 0.2f, new Vector3(0f, 60f, 0f));
        tp.from = Vector3.zero;

        tp.delay = 0.5f;
        tp.method = UITweener.Method.Linear;
        tp.ignoreTimeScale = false;

        easeStrongIn(tp.animationCurve);

        return tp;
    }

    public static TweenAlpha InGameComboOuterAlpha(GameObject obj)
    {
        // Fades from alpha 1 to 0 over 0.2 s after a 0.5 s wait.
        TweenAlpha ta = TweenAlpha.Begin(obj, 0.2f, 0f);
        ta.value = 1f;

        ta.delay = 0.5f;
        ta.method = UITweener.Method.Linear;
        ta.ignoreTimeScale = false;

        easeStrongIn(ta.animationCurve);

        return ta;
    }

    public static TweenScale BalloonInner(GameObject obj)
    {
        TweenScale ts = TweenScale.Begin(obj, 0.5f, new Vector3(1f, 1f, 1f));
        // Collapsing x and y to 0 before the tween runs keeps the object from showing at full size
        // until its first update.
        obj.transform.localScale = new Vector3(0f, 0f, 1f);
        ts.from = new Vector3(0f, 0f, 1f);

        ts.delay = 0f;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeElasticOut(ts.animationCurve);

        return ts;
    }

    /// <summary>
    /// The int delay is in seconds, and the scale shrinks from 1 to 0
    /// over 0.2 s.
    /// </summary>
    public static TweenScale BalloonOuter(GameObject obj, int delay)
    {
        TweenScale ts = TweenScale.Begin(obj, 0.2f, new Vector3(1f, 1f, 1f));
        // The target passed to Begin is overwritten here, so the tween ends at (0, 0, 1).
        ts.to = new Vector3(0f, 0f, 1f);

        // The whole-second int is widened to the float delay.
        ts.delay = delay;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeStrongIn(ts.animationCurve);

        return ts;
    }

    public static TweenPosition InGameRecordInner(GameObject obj, Vector3 pos)
    {
        TweenPosition tp = TweenPosition.Begin(obj, 0.5f, pos);
        // Starts 250 units left of pos; for example, pos (100, 0, 0) gives a start of (-150, 0,
        // 0). The object is moved there at once before it slides in over 0.5 s.
        Vector3 tweenFrom = new Vector3(pos.x - 250f, pos.y, pos.z);
        obj.transform.localPosition = tweenFrom;
        tp.from = tweenFrom;

        tp.delay = 0f;
        tp.method = UITweener.Method.Linear;
        tp.ignoreTimeScale = false;

        easeStrongOut(tp.animationCurve);

        return tp;
    }

    public static TweenPosition InGameRecordOuter(GameObject obj, Vector3 pos)
    {
        TweenPosition tp = TweenPosition.Begin(obj, 0.5f, pos);
        // After a 1 s wait, slides 250 units left of pos over 0.5 s.
        tp.to = new Vector3(pos.x - 250f, pos.y, pos.z);

        tp.delay = 1f;
        tp.method = UITweener.Method.EaseIn;
        tp.ignoreTimeScale = false;

        easeStrongIn(tp.animationCurve);

        return tp;
    }

    public static TweenPosition TutorialPointInner(GameObject obj, Vector3 pos)
    {
        // With PingPong style the tween loops between pos + 10 on y and pos, and EaseInOut slows
        // each turnaround.
        TweenPosition tp = TweenPosition.Begin(obj, 0.5f, pos);
        obj.transform.localPosition = pos;
        Vector3 tweenTo = pos;
        tweenTo.y += 10f;
        tp.from = tweenTo;

        tp.style = UITweener.Style.PingPong;
        tp.method = UITweener.Method.EaseInOut;
        tp.ignoreTimeScale = false;

        return tp;
    }

    public static TweenColor TutorialPointOuter(GameObject obj, float delay, float duration = 0.2f)
    {
        // Fades from opaque white to fully transparent white. The tween's delay and duration come
        // from the caller.
        TweenColor tc = TweenColor.Begin(obj, duration, new Color(1f, 1f, 1f, 0f));

        // Only objects with a UISprite get their alpha reset to 1, so the fade starts from opaque;
        // other objects keep their current alpha.
        UISprite tmpSprite = obj.GetComponent<UISprite>();
        if (tmpSprite != null)
        {
            tmpSprite.alpha = 1f;
        }

        tc.from = Color.white;
        tc.delay = delay;
        tc.method = UITweener.Method.Linear;
        tc.ignoreTimeScale = false;

        easeStrongIn(tc.animationCurve);

        return tc;
    }

    public static TweenPosition GuideBalloonInnerPosition(GameObject obj, Vector3 position, float _y = 15f)
    {
        // Works like TutorialPointInner but with a 0.4 s cycle and a bounce height of _y, 15 by
        // default.
        TweenPosition tp = TweenPosition.Begin(obj, 0.4f, position);
        obj.transform.localPosition = position;
        Vector3 tweenTo = position;
        tweenTo.y += _y;
        tp.from = tweenTo;

        tp.style = UITweener.Style.PingPong;
        tp.method = UITweener.Method.EaseInOut;
        tp.ignoreTimeScale = false;

        return tp;
    }

    public static TweenScale GuideBalloonInnerScale(GameObject obj)
    {
        Vector3 tweenFrom = new Vector3(0f, 0f, 1f);
        // Grows from (0, 0, 1) to full size once over 0.4 s. The scale is set to the start value
        // at once.
        TweenScale ts = TweenScale.Begin(obj, 0.4f, Vector3.one);
        obj.transform.localScale = tweenFrom;
        ts.from = tweenFrom;

        ts.style = UITweener.Style.Once;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        easeStrongOut(ts.animationCurve);

        return ts;
    }

    public static TweenColor GuideBalloonOuter(GameObject obj, float delay, float duration = 0.25f)
    {
        // The same fade as TutorialPointOuter, with a longer 0.25 s default duration.
        return TutorialPointOuter(obj, delay, duration);
    }

    public static TweenScale BeginStamp(GameObject obj, float tweenTime = 0.25f)
    {
        Vector3 tweenFrom = new Vector3(4f, 4f, 1f);
        // Drops from 4x scale to 1 over tweenTime with EaseIn, so the shrink speeds up as it
        // lands.
        TweenScale ts = TweenScale.Begin(obj, tweenTime, Vector3.one);
        ts.from = tweenFrom;

        ts.style = UITweener.Style.Once;
        ts.method = UITweener.Method.EaseIn;
        ts.ignoreTimeScale = false;

        return ts;
    }

    public static TweenScale StampedFrom(GameObject obj, float tweenTime = 0.05f)
    {
        Vector3 tweenTo = new Vector3(0.97f, 0.97f, 1f);
        // A quick 0.05 s dip from 1 to 0.97.
        TweenScale ts = TweenScale.Begin(obj, tweenTime, tweenTo);
        ts.from = Vector3.one;

        ts.style = UITweener.Style.Once;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        return ts;
    }

    public static TweenScale StampedTo(GameObject obj, float tweenTime = 0.05f)
    {
        Vector3 tweenFrom = new Vector3(0.9f, 0.9f, 1f);
        // A quick 0.05 s recovery from 0.9 to 1.
        TweenScale ts = TweenScale.Begin(obj, tweenTime, Vector3.one);
        ts.from = tweenFrom;

        ts.style = UITweener.Style.Once;
        ts.method = UITweener.Method.Linear;
        ts.ignoreTimeScale = false;

        return ts;
    }

    /// <summary>
    /// Runs a fixed timeline on label. After a 2 s wait it scales from 0.8 to 1 and tweens alpha to
    /// 1 over 1 s. When that finishes, it waits 10 s, scales back to 0.8 and fades to 0 over 1 s,
    /// then deactivates the object at about 14 s in.
    /// </summary>
    public static void ApplyTutorialTexture(GameObject label)
    {
        GameObject captured = label;
        float DELAY_SEC = 1f;
        int FOLLOW_UI_TWEEN_COUNT = 2;
        float FOLLOW_UI_TWEEN_DURATION = 1f;
        float SCALE_FACTOR = 0.8f;
        Vector3 TRANSFORM_TEXT_SCALE = new Vector3(SCALE_FACTOR, SCALE_FACTOR, SCALE_FACTOR);
        float FOLLOW_UI_BEGIN_ALPHA = 1f;
        float FOLLOW_UI_END_ALPHA = 0f;

        TweenScale textTranslateFrom = TweenScale.Begin(captured, DELAY_SEC, Vector3.one);
        // The int count of 2 is used as a delay of 2 seconds.
        textTranslateFrom.delay = FOLLOW_UI_TWEEN_COUNT;
        textTranslateFrom.from = TRANSFORM_TEXT_SCALE;
        textTranslateFrom.method = UITweener.Method.EaseOut;
        // Clearing the finish handlers drops any callbacks left on a tweener that Begin may have
        // reused from an earlier run.
        textTranslateFrom.onFinished.Clear();

        TweenAlpha textFade = TweenAlpha.Begin(captured, DELAY_SEC, FOLLOW_UI_BEGIN_ALPHA);
        textFade.delay = FOLLOW_UI_TWEEN_COUNT;
        textFade.method = UITweener.Method.Linear;
        textFade.onFinished.Clear();

        // The final true registers the callback as one-shot, so it is removed after firing once.
        EventDelegate.Add(textFade.onFinished, delegate()
        {
            TweenScale translateTextTo = TweenScale.Begin(captured, DELAY_SEC, TRANSFORM_TEXT_SCALE);
            // 1 s times 10 gives a 10 s hold before the closing tweens start.
            translateTextTo.delay = FOLLOW_UI_TWEEN_DURATION * 10;
            translateTextTo.method = UITweener.Method.EaseIn;

            TweenAlpha fadeOut = TweenAlpha.Begin(captured, FOLLOW_UI_TWEEN_DURATION, FOLLOW_UI_END_ALPHA);
            fadeOut.delay = FOLLOW_UI_TWEEN_DURATION * 10;
            fadeOut.method = UITweener.Method.Linear;

            // Deactivation hangs on the scale tween. The fade has the same 10 s delay and 1 s
            // duration, so both end together.
            EventDelegate.Add(translateTextTo.onFinished, delegate()
            {
                captured.SetActive(false);
            }, true);
        }, true);
    }

    /// <summary>
    /// Keyframe takes time, value, inTangent and outTangent. The last int is stored as the key's
    /// tangentMode.
    /// </summary>
    private static Keyframe createKeyframe(float time, float value, float inTangent, float outTangent, int tangentMode)
    {
        Keyframe kFrame = new Keyframe(time, value, inTangent, outTangent);
        kFrame.tangentMode = tangentMode;
        return kFrame;
    }
}
