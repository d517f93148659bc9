using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using UnityEngine;

namespace ElleFen;

/// <summary>Instanced trees on a building lot. Each instance set carries a position texture (RGBAFloat: position and growth per
/// tree). For a cleared lot, zero the alpha (growth) channel of every texel inside it so those trees are no longer drawn. The
/// tree rustle sounds are separate scene objects, so they are hidden too.</summary>
internal static class TreeCut
{
    /// <summary>
    /// Circles in the XZ plane, one per key; adding with an existing key replaces that key's
    /// circle.
    /// </summary>
    private static readonly Dictionary<string, (Vector3 centre, float radius)> Clearings = new();
    // Per position texture: the texture, its untouched data and the number of tree rows in it.
    private static readonly Dictionary<int, (Texture2D tex, byte[] original, int rows)> Textures = new();
    private static readonly List<GameObject> Trunks = new();
    private static bool _dirty;

    /// <summary>
    /// A null key is ignored. Nothing changes on screen until the next Update applies it.
    /// </summary>
    public static void Add(string key, Vector3 centre, float radius)
    {
        if (key == null) return;
        Clearings[key] = (centre, radius);
        _dirty = true;
    }

    public static void Remove(string key)
    {
        if (key == null) return;
        // Only marks a change when the key was present, so removing an unknown key costs no
        // re-apply.
        if (Clearings.Remove(key)) _dirty = true;
    }

    /// <summary>Call every frame. Applies the pending change.</summary>
    public static void Update()
    {
        if (!_dirty) return;
        // Cleared before Apply so a throwing Apply isn't retried every frame.
        _dirty = false;
        Apply();
    }

    /// <summary>
    /// Horizontal distance only; height is ignored. The test is strict and pad widens each radius.
    /// For example, radius 10 with pad 2.5 clears a tree 12.4 m away but not one at 12.5 m.
    /// </summary>
    private static bool Cleared(float x, float z, float pad)
    {
        foreach (var (centre, radius) in Clearings.Values)
        {
            float dx = x - centre.x, dz = z - centre.z, r = radius + pad;
            if (dx * dx + dz * dz < r * r) return true;
        }
        return false;
    }

    private static void Apply()
    {
        int hidden = 0, trunks = 0;
        try
        {
            Find();
            foreach (var (tex, original, rows) in Textures.Values)
            {
                if (tex == null) continue;
                // Every pass starts from the untouched data (4 floats, 16 bytes per texel), so a
                // removed clearing brings its trees back.
                var data = new float[original.Length / 4];
                Buffer.BlockCopy(original, 0, data, 0, original.Length);
                for (int i = 0; i < rows; i++)
                {
                    int at = i * 4;
                    // Trees that already have zero growth are left alone and aren't counted.
                    if (data[at + 3] <= 0f) continue;
                    // Channel 0 is x and channel 2 is z.
                    if (Cleared(data[at], data[at + 2], 2.5f)) { data[at + 3] = 0f; hidden++; }
                }
                var raw = new byte[original.Length];
                Buffer.BlockCopy(data, 0, raw, 0, raw.Length);
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(raw));
                tex.Apply(false, false);
            }
            // The rustle sounds are their own small GameObjects next to each tree.
            foreach (var t in Trunks) if (t != null) t.SetActive(true);
            Trunks.Clear();
            // With no clearings left, the texture pass above has already restored everything.
            if (Clearings.Count > 0)
            {
                foreach (var fs in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
                {
                    if (fs == null || !fs.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                    var p = fs.transform.position;
                    if (!Cleared(p.x, p.z, 2.5f)) continue;
                    fs.gameObject.SetActive(false);
                    Trunks.Add(fs.gameObject);
                    trunks++;
                }
            }
        }
        catch (Exception e)
        {
            FortifyApi.Log("Trees: couldn't clear the lot (" + e.Message + ").");
            // Skips the summary line; a partly applied change stays as it is.
            return;
        }
        if (Clearings.Count > 0) FortifyApi.Log($"Trees: {hidden} tree(s) cleared off the lot ({trunks} trunk(s)).");
    }

    /// <summary>Collect the readable tree position textures not seen yet, keeping a copy of their original data.</summary>
    private static void Find()
    {
        var ims = new List<InstanceObjectData>();
        try
        {
            var mgr = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            var list = mgr != null ? mgr.BackedInstanceObjects : null;
            for (int i = 0; list != null && i < list.Count; i++)
                if (list[i] != null) ims.Add(list[i]);
        }
        catch { }
        foreach (var im in ims)
        {
            try
            {
                // Only instance sets whose Id contains "tree" (any case). A null Id counts as not
                // matching.
                if ((im.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                var tex = im.PositionData;
                // Only CPU-readable RGBAFloat data has the 16-byte texel layout read here.
                if (tex == null || !tex.isReadable || tex.format != TextureFormat.RGBAFloat) continue;
                int id = tex.GetInstanceID();
                // Keyed by instance id, so the original is copied once, before any edit, and never
                // from zeroed data.
                if (Textures.ContainsKey(id)) continue;
                var src = tex.GetRawTextureData();
                var original = new byte[src.Length];
                for (int i = 0; i < original.Length; i++) original[i] = src[i];
                // Capped by what the data holds. For example, 1,024 bytes gives at most 64 rows
                // even if InstanceCount is 100.
                Textures[id] = (tex, original, Math.Min(im.InstanceCount, original.Length / 16));
            }
            catch { }
        }
    }

    /// <summary>Put the whole lot back, for when a save is unloaded.</summary>
    public static void Reset()
    {
        try
        {
            foreach (var (tex, original, _) in Textures.Values)
            {
                if (tex == null) continue;
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(original));
                tex.Apply(false, false);
            }
        }
        catch { }
        foreach (var t in Trunks) if (t != null) t.SetActive(true);
        Trunks.Clear();
        Textures.Clear();
        Clearings.Clear();
        _dirty = false;
    }
}
