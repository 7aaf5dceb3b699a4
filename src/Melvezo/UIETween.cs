/*
 * Plays tweens on this GameObject in response to press, release and click events. Each Action in
 * sourceList names the event that starts it and the property to animate. OnClick and OnPress pick
 * the matching actions, and Execute routes each one to a per-property method that starts the
 * tween, replaces its start value and sets its easing curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{


public class UIETween : MonoBehaviour
{
    public enum SourceEvent
    {
        Pressed = 0,
        Released = 1,
        Clicked = 2,
    }
    public enum TargetProperty
    {
        Scale = 0,
        Rotation = 1,
        Position = 2,
        Color = 3,
        Alpha = 4,
    }
    [Serializable]
    public class Action
    {
        public SourceEvent sourceEvent;
        public TargetProperty targetProperty;
        public Vector3 to;
        public Vector3 from;
        /// <summary>
        /// Used as the tween's delay, not as a start value.
        /// </summary>
        public float fromValue;
        /// <summary>
        /// Used as the tween duration passed to Begin, not as an end value.
        /// </summary>
        public float toValue;
        public CurveDB.Type curveType;
        public AnimationCurve curveData;
        /// <summary>
        /// Start alpha of an Alpha tween; alphaAlpha is its end alpha.
        /// </summary>
        public float colorAlpha = 1.0f;
        public float alphaAlpha = 1.0f;
        public Color colorFrom = Color.white;
        public Color colorTo = Color.white;
        public Quaternion rotationFrom = Quaternion.identity;
        public Quaternion rotationTo = Quaternion.identity;
    }

    public List<Action> sourceList = new List<Action>();

    private void OnClick()
    {
        foreach (var action in sourceList)
        {
            if (action.sourceEvent == SourceEvent.Clicked)
                Execute(action);
        }
    }
    private void OnPress(bool isPressed)
    {
        foreach (var action in sourceList)
        {
            // Pressed actions run on press-down and Released ones on release; actions with Clicked
            // run only from OnClick.
            if (action.sourceEvent == SourceEvent.Pressed && isPressed)
                Execute(action);
            if (action.sourceEvent == SourceEvent.Released && !isPressed)
                Execute(action);
        }
    }
    private void Execute(Action action)
    {
        switch(action.targetProperty)
        {
            case TargetProperty.Scale     : ExecuteScaleTween    (action); break;
            case TargetProperty.Rotation  : ExecuteRotationTween (action); break;
            case TargetProperty.Position  : ExecutePositionTween (action); break;
            case TargetProperty.Color     : ExecuteColorTween    (action); break;
            case TargetProperty.Alpha     : ExecuteAlphaTween    (action); break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    private void ExecuteScaleTween(Action action)
    {
        // Begin starts the tween toward the target over toValue seconds; the start is then
        // replaced with the action's own value, so the tween runs from there rather than from the
        // current scale.
        var tween = TweenScale.Begin (gameObject, action.toValue, action.to);
        tween.delay    = action.fromValue;
        tween.from     = action.from;
        // A linear method leaves the easing to the animation curve set next.
        tween.method   = UITweener.Method.Linear;
        SetCurve(action, tween);
    }
    private void ExecuteRotationTween(Action action)
    {
        var tween = TweenRotation.Begin (gameObject, action.toValue, action.rotationTo);
        tween.delay    = action.fromValue;
        // The quaternion start is converted to Euler angles, the form the rotation tween takes.
        tween.from     = action.rotationFrom.eulerAngles;
        tween.method   = UITweener.Method.Linear;
        SetCurve(action, tween);
    }
    private void ExecutePositionTween(Action action)
    {
        var tween = TweenPosition.Begin (gameObject, action.toValue, action.to);
        tween.delay    = action.fromValue;
        tween.from     = action.from;
        tween.method   = UITweener.Method.Linear;
        SetCurve(action, tween);
    }
    private void ExecuteColorTween(Action action)
    {
        var tween = TweenColor.Begin (gameObject, action.toValue, action.colorTo);
        tween.delay = action.fromValue;
        tween.from   = action.colorFrom;
        tween.method = UITweener.Method.Linear;
        SetCurve(action, tween);
    }
    private void ExecuteAlphaTween(Action action)
    {
        var tween = TweenAlpha.Begin (gameObject, action.toValue, action.alphaAlpha);
        tween.delay  = action.fromValue;
        tween.from   = action.colorAlpha;
        tween.method = UITweener.Method.Linear;
        SetCurve(action, tween);
    }
    private void SetCurve(Action action, UITweener tween)
    {
        // A curve from CurveDB for the chosen type wins; the action's own curveData is used only
        // when that lookup returns null.
        tween.animationCurve = CurveDB.GetCurve(action.curveType) ?? action.curveData;
    }
}
}
