// The stand-in world that the example host and the tests load in place of the game's map.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs;

public static class World
{
    public static readonly List<string> Printed = new();

    public static void Print(string line)
    {
        Printed.Add(line);
        Console.WriteLine(line);
    }

    public static void Load()
    {
        Box(null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        Box(null, new Vector3(0, 1.5f, 6.5f), new Vector3(10, 3, 1));
        var player = new GameObject("Player");
        player.AddComponent<Player>();
        player.AddComponent<PlayerInventory>();
        Box(player.transform, new Vector3(0, 0.9f, 0), new Vector3(0.5f, 1.8f, 0.5f));
        var cam = new GameObject("Camera").AddComponent<Camera>().transform;
        cam.parent = player.transform;
        cam.localPosition = new Vector3(0, 1.6f, 0);
        new GameObject("Money").AddComponent<MoneyManager>().cashBalance = 50000;
        new GameObject("Notifications").AddComponent<NotificationsManager>();

        var rack = new StorableItemDefinition { Name = "Storage Rack" };
        var bin = new StorableItemDefinition { Name = "Trash Can" };
        new GameObject("Dan's Hardware").AddComponent<Shop>().Listings.AddRange([new(bin, 25, "Tools"), new(rack, 100, "Furniture")]);
        new GameObject("Handy Hank's Hardware").AddComponent<Shop>().Listings.Add(new(rack, 100, "Storage"));
        new GameObject("Gas-Mart").AddComponent<Shop>().Listings.AddRange([new(bin, 30, "Misc"), new(rack, 120, "Misc")]);

        // Trees at 0 m, 5 m (higher up) and 6 m from (8, 0, 10), and one far off; alpha is the growth.
        Vector3[] trees = [new(8, 0, 10), new(13, 3, 10), new(8, 0, 16), new(-15, 0, -10)];
        var tex = new Texture2D(trees.Length, 1, TextureFormat.RGBAFloat);
        for (int i = 0; i < trees.Length; i++)
        {
            tex.SetPixel(i, 0, new Color(trees[i].x, trees[i].y, trees[i].z, 1));
            new GameObject("TreeRustle").AddComponent<FoliageRustleSound>().transform.position = trees[i];
        }
        new GameObject("Instancing").AddComponent<InstancingManager>().BackedInstanceObjects.Add(new("Forest_Trees", tex, trees.Length));
    }

    public static void Unload()
    {
        // Unity's GameObject has no Kept member. Here it decides which root objects survive an
        // unload.
        foreach (var go in Object.FindObjectsOfType<GameObject>().Where(g => !g.Kept && g.transform.parent == null).ToList())
            Object.Destroy(go);
    }

    private static void Box(Transform parent, Vector3 at, Vector3 size)
    {
        var box = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
        box.parent = parent;
        box.localPosition = at;
        box.localScale = size;
    }
}
