/*
 * Builds the room's models in code, each from scaled cube primitives under an empty root object,
 * with the materials made once and shared. Part is the only builder. Given no material, it makes
 * an empty grouping object and ignores the scale arguments. Given a material, it makes a cube with
 * that scale and material. Find then reaches a named part, such as the counter's Lamp, inside a
 * built model.
 */
using UnityEngine;

namespace MoneyRoomMod;

/// <summary>The room's models, from primitives and no asset files. Each faces +z; its origin is on the floor once lifted by
/// its FitLift, or on the wall.</summary>
internal static class MoneyModels
{
    /// <summary>
    /// Every part built with one of these materials uses the same instance through sharedMaterial,
    /// so changing a material's color changes every part that uses it.
    /// </summary>
    private static readonly Material Steel = Mat(0.5f, 0.52f, 0.54f), Dark = Mat(0.1f, 0.1f, 0.12f), Wood = Mat(0.55f, 0.4f, 0.22f),
        Bills = Mat(0.36f, 0.42f, 0.3f), LampOn = Mat(1f, 0.3f, 0.2f);
    public static readonly Material LampOff = Mat(0.25f, 0.08f, 0.06f);

    private static Material Mat(float r, float g, float b) => new(Shader.Find("Standard")) { color = new Color(r, g, b) };

    private static Transform Part(Transform parent, string name, Material mat, float x, float y, float z, float sx, float sy, float sz)
    {
        // An empty GameObject keeps scale one, so the cubes placed under it are not stretched by
        // their parent.
        var t = (mat == null ? new GameObject(name) : GameObject.CreatePrimitive(PrimitiveType.Cube)).transform;
        t.name = name;
        t.SetParent(parent);
        t.localPosition = new Vector3(x, y, z);
        if (mat == null) return t;
        t.localScale = new Vector3(sx, sy, sz);
        // The new cube has no children yet, so this finds the cube's own renderer.
        t.GetComponentInChildren<Renderer>().sharedMaterial = mat;
        return t;
    }

    public static GameObject Counter()
    {
        var root = Part(null, "Cash Counter", null, 0, 0, 0, 0, 0, 0);
        Part(root, "Cart", Steel, 0, 0.3f, 0, 0.6f, 0.8f, 0.5f);
        Part(root, "Body", Dark, 0, 0.85f, 0, 0.4f, 0.3f, 0.35f);
        var rollers = Part(root, "Rollers", null, 0, 0.98f, 0.04f, 0, 0, 0);
        Part(rollers, "Roller", Steel, 0, 0, -0.03f, 0.3f, 0.04f, 0.04f);
        Part(rollers, "Roller", Steel, 0, 0, 0.03f, 0.3f, 0.04f, 0.04f);
        Part(root, "Feed", Steel, 0, 1.01f, -0.1f, 0.3f, 0.01f, 0.15f);
        Part(root, "Lamp", LampOn, 0.15f, 1.02f, 0.14f, 0.04f, 0.04f, 0.04f);
        return root.gameObject;
    }

    public static GameObject Pallet()
    {
        var root = Part(null, "Money Pallet", null, 0, 0, 0, 0, 0, 0);
        Part(root, "Deck", Wood, 0, 0.025f, 0, 1.2f, 0.15f, 1f);
        return root.gameObject;
    }

    public static GameObject Shelf()
    {
        var root = Part(null, "Money Shelf", null, 0, 0, 0, 0, 0, 0);
        Part(root, "Back", Steel, 0, 0, 0.01f, 1.5f, 1.3f, 0.02f);
        // Gives three boards at local heights -0.5, 0 and 0.5, each 0.25 deep and reaching from
        // 0.01 to 0.26 in z, in front of the back panel; Stacks stands 8 bricks on each.
        for (int i = 0; i < 3; i++) Part(root, "Board", Steel, 0, -0.5f + i * 0.5f, 0.135f, 1.5f, 0.03f, 0.25f);
        return root.gameObject;
    }

    public static GameObject Brick()
    {
        var root = Part(null, "Cash Brick", null, 0, 0, 0, 0, 0, 0);
        Part(root, "Bills", Bills, 0, 0, 0, 0.18f, 0.1f, 0.23f);
        Part(root, "Strap", Steel, 0, 0, 0, 0.185f, 0.105f, 0.05f);
        return root.gameObject;
    }

    /// <summary>
    /// Searches depth-first: a child's whole subtree is searched before its later siblings, and the
    /// first match wins. The root itself is never compared, and the result is null when nothing
    /// matches.
    /// </summary>
    public static Transform Find(Transform root, string name)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            var t = root.GetChild(i);
            if (t.name == name) return t;
            if ((t = Find(t, name)) != null) return t;
        }
        return null;
    }
}
