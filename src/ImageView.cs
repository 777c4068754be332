using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum ImageLastFrame { Clear }
public enum ImageLoopType { ABAB }

/// <summary>
/// An image on screen. Its texture is kept on its Material, which copies share until CreateMaterial.
/// </summary>
public class ImageView : MonoBehaviour
{
    static readonly List<ImageView> views = new List<ImageView>();
    public Material material = new Material();
    public float width, height;
    public float opacity = 1;
    public bool hidden;

    ArrayList frames;
    float frameTime, startTime;
    int cycle, steps;
    ImageLastFrame lastFrame;

    void Awake() => views.Add(this);

    /// <summary>The live view whose object has this name now.</summary>
    public static ImageView Find(string name)
    {
        views.RemoveAll(v => !v);
        return views.Find(v => v.name == name);
    }

    public Texture2D texture
    {
        get => material.mainTexture;
        set => material.mainTexture = value;
    }

    public void CreateMaterial() => material = new Material(material);

    public void SizeToFit(float d)
    {
        width = texture.width / d;
        height = texture.height / d;
    }

    /// <summary>
    /// Shows the frames one after another, ABAB going forth and back, for `times` rounds of
    /// `duration` seconds each.
    /// </summary>
    public void PlayImageAnimation(ArrayList frames, float duration, int times, ImageLastFrame lastFrame, ImageLoopType loopType)
    {
        this.frames = frames;
        this.lastFrame = lastFrame;
        cycle = frames.Count > 1 ? 2 * frames.Count - 2 : 1;
        frameTime = duration / cycle;
        steps = cycle * times;
        startTime = Time.time;
        texture = (Texture2D)frames[0];
    }

    public void StopAnimation()
    {
        if (frames != null && lastFrame == ImageLastFrame.Clear)
            texture = null;
        frames = null;
    }

    void Update()
    {
        if (frames == null)
            return;
        int step = (int)((Time.time - startTime) / frameTime + 1e-4f);
        if (step >= steps)
        {
            StopAnimation();
            return;
        }
        int i = step % cycle;
        texture = (Texture2D)frames[i < frames.Count ? i : cycle - i];
    }
}
