/*
 * Runs the app's animations as DOTween tweens on one of three things: a float property reached by
 * reflection, an ImageView's opacity found by name, or a transform's local position, rotation or
 * scale. Each tween's ease is chosen from AnimatorEaseType. An object named by a string is looked
 * up at the moment of the call, so it must exist then, and GameObject.Find also needs it to be
 * active. Transform tweens have the transform as their target, and that target is what
 * RemoveAnimation kills.
 */
using DG.Tweening;
using UnityEngine;

public enum AnimatorEaseType { Linear, EaseOutBack, AnimationCurve }

/// <summary>Animations by name or by transform, run on the frame clock.</summary>
public static class SWAnimator
{
    /// <summary>
    /// Any value other than Linear and EaseOutBack, which here means AnimationCurve, eases in and
    /// out along a sine.
    /// </summary>
    static Ease ToEase(AnimatorEaseType ease) =>
        ease == AnimatorEaseType.Linear ? Ease.Linear : ease == AnimatorEaseType.EaseOutBack ? Ease.OutBack : Ease.InOutSine;

    /// <summary>Animates the float property propertyName of target.</summary>
    public static void DoAnimation(object target, string propertyName, float to, float duration, AnimatorEaseType ease)
    {
        var property = target.GetType().GetProperty(propertyName);
        // SetTarget ties the tween to target, so DOTween.Kill(target) stops it. RemoveAnimation
        // reaches it only when target is that Transform.
        DOTween.To(() => (float)property.GetValue(target), v => property.SetValue(target, v), to, duration)
            .SetTarget(target).SetEase(ToEase(ease));
    }

    /// <summary>Fades the named view's opacity. Every caller passes false for flag, whose meaning the callers leave unsaid.</summary>
    public static void AlphaFadeTo(string name, float to, float duration, bool flag, AnimatorEaseType ease)
    {
        var view = ImageView.Find(name);
        DOTween.To(() => view.opacity, v => view.opacity = v, to, duration).SetTarget(view).SetEase(ToEase(ease));
    }

    public static void AlphaFadeTo(string name, float from, float to, float duration, bool flag, AnimatorEaseType ease)
    {
        // Sets the starting opacity first, so the tween below runs from `from` to `to`.
        ImageView.Find(name).opacity = from;
        AlphaFadeTo(name, to, duration, flag, ease);
    }

    public static void MoveTo(Transform t, Vector3 to, float duration, AnimatorEaseType ease) => t.DOLocalMove(to, duration).SetEase(ToEase(ease));
    public static void MoveTo(string name, Vector3 to, float duration, AnimatorEaseType ease) => MoveTo(GameObject.Find(name).transform, to, duration, ease);
    public static void RotateTo(string name, Vector3 to, float duration, AnimatorEaseType ease) => GameObject.Find(name).transform.DOLocalRotate(to, duration).SetEase(ToEase(ease));
    public static void ScaleTo(string name, Vector3 to, float duration, AnimatorEaseType ease) => GameObject.Find(name).transform.DOScale(to, duration).SetEase(ToEase(ease));

    /// <summary>Stops what runs on that transform.</summary>
    public static void RemoveAnimation(Transform t) => DOTween.Kill(t);
}
