using System;
using UnityEngine;

namespace MoneyRoomMod;

/// <summary>What the room sounds like.
///
/// The counter's flutter is short bursts of lowpassed noise, thirty-eight a second, with a 110 Hz hum under it. The thud is
/// lowpassed noise over a 70 Hz tone, dying away fast.
/// Everything here is synthesized at load: no asset files.</summary>
internal static class Sounds
{
    private static AudioClip _flutter, _thud;
    private static AudioSource _2d;

    /// <summary>Build a mono clip of <paramref name="seconds"/> at 22,050 Hz from <paramref name="f"/>, samples in -1..1.</summary>
    private static AudioClip Make(string name, float seconds, Func<float, System.Random, float> f)
    {
        int n = (int)(seconds * 22050);
        var vals = new float[n];
        // A fixed seed from the name, so each clip sounds the same every load.
        var rnd = new System.Random(unchecked(name.Length * 977));
        for (int i = 0; i < n; i++) vals[i] = Mathf.Clamp(f(i / 22050f, rnd), -1f, 1f);
        var clip = AudioClip.Create(name, n, 1, 22050, false);
        clip.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(vals), 0);
        // Nothing else references the clips, so they are kept from unused-asset unloading.
        clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return clip;
    }

    private static void Ensure()
    {
        // Built once, on the first sound.
        if (_2d != null) return;
        var go = new GameObject("MR_Audio");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _2d = go.AddComponent<AudioSource>();
        _2d.playOnAwake = false;
        // Fully 2D: heard at the same level wherever the player stands.
        _2d.spatialBlend = 0f;
        // The lowpass state lives in the closure and relies on Make calling f once per sample in
        // order.
        float lp = 0f;
        _flutter = Make("MR_Flutter", 1f, (t, r) =>
        {
            // Each burst is 18% of a 1/38 s cycle, about 4.7 ms.
            float noise = Mathf.Repeat(t * 38f, 1f) < 0.18f ? (float)r.NextDouble() * 2f - 1f : 0f;
            lp += (noise - lp) * 0.5f;
            return lp * 0.6f + Mathf.Sin(t * 2f * Mathf.PI * 110f) * 0.06f;
        });
        float lp2 = 0f;
        _thud = Make("MR_Thud", 0.25f, (t, r) =>
        {
            float n = (float)r.NextDouble() * 2f - 1f;
            // A heavier lowpass than the flutter's 0.5, for a duller thud.
            lp2 += (n - lp2) * 0.08f;
            // At the clip's end (0.25 s) the envelope is about e^-5.5, near 0.004.
            return (lp2 * 2.2f + Mathf.Sin(t * 2f * Mathf.PI * 70f) * 0.5f) * Mathf.Exp(-t * 22f);
        });
    }

    /// <summary>The counter running.</summary>
    public static void Count(Vector3 at, float seconds)
    {
        try { Ensure(); _2d.PlayOneShot(_flutter, 0.5f); } catch { }
    }

    public static void Thud()
    {
        try { Ensure(); _2d.PlayOneShot(_thud, 0.8f); } catch { }
    }
}
