using System.Collections.Generic;
using UnityEngine;

/// <summary>Background music on bgSoundSource, and effects played from Resources.</summary>
public static class SoundMgr
{
    public static AudioSource bgSoundSource;
    static readonly List<AudioSource> effects = new List<AudioSource>();
    static GameObject host;

    static AudioSource NewSource()
    {
        if (!host)
            host = new GameObject("SoundMgr");
        return host.AddComponent<AudioSource>();
    }

    public static void PlayBGSound(string path, bool loop)
    {
        if (!bgSoundSource)
            bgSoundSource = NewSource();
        bgSoundSource.clip = Resources.Load<AudioClip>(path);
        bgSoundSource.loop = loop;
        bgSoundSource.Play();
    }

    /// <summary>Plays the clip as an effect and gives it back, so a caller can wait its length.</summary>
    public static AudioClip PlaySound(string path)
    {
        effects.RemoveAll(s => !s);
        var source = effects.Find(s => !s.isPlaying);
        if (source == null)
            effects.Add(source = NewSource());
        source.clip = Resources.Load<AudioClip>(path);
        source.Play();
        return source.clip;
    }

    public static void StopAllEffectSounds() => effects.ForEach(s => s.Stop());
}
