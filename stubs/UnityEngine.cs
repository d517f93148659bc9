// Stand-in for UnityEngine: the members that the mod calls, over plain objects in memory. Not the engine: nothing is drawn,
// colliders are boxes, and only turns about the vertical axis move children.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Stubs;

namespace UnityEngine;

public enum KeyCode { None, E, R, Alpha0, Alpha9, LeftShift, RightShift, LeftControl, RightControl, Mouse0, Mouse1 }
public enum Space { World, Self }
public enum HideFlags { DontUnloadUnusedAsset = 32 }
public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }
public enum PrimitiveType { Cylinder = 2, Cube }

/// <summary>
/// These constructors discard their arguments, unlike Unity's, which keep them.
/// </summary>
public struct Vector2 { public Vector2(float x, float y) { } }
public struct Rect { public Rect(float x, float y, float width, float height) { } }

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 right => new(1, 0, 0);
    /// <summary>
    /// Any index other than 0 or 1 gives z here; Unity throws for an index outside 0 to 2.
    /// </summary>
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public static class Mathf
{
    public const float PI = MathF.PI, Rad2Deg = 180f / MathF.PI;
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Exp(float f) => MathF.Exp(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Round(float f) => MathF.Round(f);
    /// <summary>
    /// Math.Clamp throws when min is above max; Unity's Mathf.Clamp does not.
    /// </summary>
    public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
    public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
}

public static class Time
{
    public static float time, deltaTime;
    public static float unscaledTime => time;
}

public static class Input
{
    internal static ICollection<KeyCode> Down = new List<KeyCode>(), Held = new List<KeyCode>();
    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
}

public static class GUI
{
    internal static string Text;
    public static void Label(Rect position, string text) => Text = text;
}

public class Object
{
    // Live objects in creation order, for the Find calls.
    internal static readonly List<Object> Live = new();
    private static int _lastId;
    private readonly int _id = ++_lastId;
    internal bool Kept;
    public virtual string name { get; set; }
    public HideFlags hideFlags;

    public Object() => Live.Add(this);
    public int GetInstanceID() => _id;
    public static void DontDestroyOnLoad(Object obj) => obj.Kept = true;
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object =>
        Live.OfType<T>().Where(o => o is not Component c || c.gameObject.activeInHierarchy).ToArray();

    /// <summary>
    /// Destroys at once, where Unity waits until the end of the frame. A destroyed component also
    /// stays in its GameObject's list here, while Unity removes it.
    /// </summary>
    public static void Destroy(Object obj)
    {
        Live.Remove(obj);
        if (obj is not GameObject go) return;
        go.transform.parent = null;
        foreach (var c in go.Parts) Live.Remove(c);
        while (go.transform.childCount > 0) Destroy(go.transform.GetChild(0).gameObject);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> Parts = new();
    public readonly Transform transform;
    public bool activeSelf = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        Parts.Add(c);
        return c;
    }

    public T GetComponent<T>() where T : Component => Parts.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) => activeSelf = value;

    /// <summary>
    /// Unity also adds a MeshFilter and gives a Cylinder a CapsuleCollider; here every primitive
    /// gets a BoxCollider.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject(type.ToString());
        go.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>();
        return go;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    /// <summary>
    /// Searches inactive children too; Unity skips them by default.
    /// </summary>
    public T GetComponentInChildren<T>() where T : Component
    {
        var found = gameObject.GetComponent<T>();
        for (int i = 0; found == null && i < transform.childCount; i++) found = transform.GetChild(i).GetComponentInChildren<T>();
        return found;
    }
}

public class MonoBehaviour : Component { }
public class Collider : Component { }
public class BoxCollider : Collider { }
public class Renderer : Component { public Material sharedMaterial; }
public class MeshRenderer : Renderer { }
/// <summary>
/// Any active camera qualifies here; Unity's Camera.main is the first enabled camera tagged
/// MainCamera.
/// </summary>
public class Camera : Component { public static Camera main => FindObjectOfType<Camera>(); }

public class Transform : Component
{
    private readonly List<Transform> _children = new();
    private Transform _parent;
    private Vector3 _euler;
    public Vector3 localPosition, localScale = new(1, 1, 1);

    public Transform parent { get => _parent; set => SetParent(value); }
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];
    public bool IsChildOf(Transform t) => this == t || (_parent != null && _parent.IsChildOf(t));
    public void Rotate(Vector3 axis, float angle, Space relativeTo) => _euler += axis * angle;

    /// <summary>
    /// Keeps the local position, so the world position moves; Unity's SetParent and its parent
    /// setter keep the world position instead.
    /// </summary>
    public void SetParent(Transform p)
    {
        _parent?._children.Remove(this);
        _parent = p;
        p?._children.Add(this);
    }

    public Vector3 eulerAngles
    {
        // Angles add up without wrapping, so they can be negative or past 360; Unity returns them
        // within 0 to 360.
        get => _parent == null ? _euler : _parent.eulerAngles + _euler;
        set => _euler = _parent == null ? value : value - _parent.eulerAngles;
    }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + Turn(_parent.eulerAngles.y, localPosition);
        set => localPosition = _parent == null ? value : Turn(-_parent.eulerAngles.y, value - _parent.position);
    }

    public Vector3 forward
    {
        get
        {
            var e = eulerAngles * (MathF.PI / 180f);
            return new Vector3(MathF.Sin(e.y) * MathF.Cos(e.x), -MathF.Sin(e.x), MathF.Cos(e.y) * MathF.Cos(e.x));
        }
        set => eulerAngles = new Vector3(-MathF.Asin(value.y / Vector3.Distance(value, default)), MathF.Atan2(value.x, value.z), 0) * Mathf.Rad2Deg;
    }

    internal static Vector3 Turn(float deg, Vector3 v)
    {
        float r = deg * MathF.PI / 180f, c = MathF.Cos(r), s = MathF.Sin(r);
        return new Vector3(c * v.x + s * v.z, v.y, c * v.z - s * v.x);
    }
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    // The nearest active box entered within maxDistance; one holding the origin isn't hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
    {
        hit = new RaycastHit { distance = maxDistance };
        foreach (var box in Object.FindObjectsOfType<BoxCollider>())
        {
            // Only the box's own localScale sets its size; Unity also applies the scale of its
            // parents.
            var c = box.transform.position;
            // The size along the world axes once turned; exact for quarter turns.
            var size = Transform.Turn(box.transform.eulerAngles.y, box.transform.localScale);
            float near = float.MinValue, far = float.MaxValue;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float half = MathF.Abs(size[i]) / 2f, t1 = (c[i] - half - origin[i]) / direction[i], t2 = (c[i] + half - origin[i]) / direction[i];
                if (MathF.Min(t1, t2) > near) (near, axis) = (MathF.Min(t1, t2), i);
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            if (near < 0 || near > far || near >= hit.distance) continue;
            var n = new float[3];
            n[axis] = -MathF.Sign(direction[axis]);
            hit = new RaycastHit { point = origin + direction * near, normal = new Vector3(n[0], n[1], n[2]), distance = near, collider = box };
        }
        return hit.collider != null;
    }
}

/// <summary>
/// Returns a shader for any name; Unity returns null when no shader has that name.
/// </summary>
public class Shader : Object { public static Shader Find(string name) => new() { name = name }; }

public class Material : Object
{
    public Color color;
    public Material(Shader shader) { }
}

// Kept as four floats a texel, as RGBAFloat is.
public class Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32) : Object
{
    private byte[] _raw = new byte[width * height * 16];
    public readonly TextureFormat format = textureFormat;
    public bool isReadable => true;
    /// <summary>
    /// For RGBA32 this returns four times the bytes Unity does.
    /// </summary>
    public Il2CppStructArray<byte> GetRawTextureData() => new((byte[])_raw.Clone());
    /// <summary>
    /// Accepts data of any length; Unity refuses data shorter than the texture needs.
    /// </summary>
    public void LoadRawTextureData(Il2CppStructArray<byte> data) => _raw = (byte[])data.Items.Clone();
    public void SetPixel(int x, int y, Color c) => Buffer.BlockCopy(new[] { c.r, c.g, c.b, c.a }, 0, _raw, (y * width + x) * 16, 16);
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public class Sprite : Object
{
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new();
}

// Nothing plays here: a clip keeps its name and length.
public class AudioClip : Object
{
    public float length;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, length = (float)lengthSamples / frequency };
    public bool SetData(Il2CppStructArray<float> data, int offsetSamples) => true;
}

public class AudioSource : Component
{
    public bool playOnAwake = true;
    public float spatialBlend;
    public void PlayOneShot(AudioClip clip, float volumeScale) => World.Print($"sound: {clip.name} ({clip.length:0.##} s)");
}
