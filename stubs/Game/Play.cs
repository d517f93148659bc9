// The example host: loads the stand-in world and, through the stand-in loader, the mod, then runs a frame for each line
// of standard input (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using Stubs;
using UnityEngine;
using WoodKit;

namespace Game;

public static class Play
{
    private static bool _started;

    public static void Main()
    {
        Start();
        for (string line; (line = Console.ReadLine()) != null;) Line(line);
    }

    public static void Start()
    {
        if (_started) return;
        _started = true;
        World.Load();
        Loader.Load(Assembly.Load("MoneyRoom"));
        Loader.Frame([], []);
    }

    /// <summary>Keys pressed ("E") and held ("+LeftShift"), then a command; one frame, or S seconds of them.</summary>
    public static void Line(string line)
    {
        var t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        List<KeyCode> down = [], held = [];
        int i = 0, frames = 1;
        if (t.Length == 0 || t[0].StartsWith('#')) return;
        for (; i < t.Length; i++)
            if (t[i][0] == '+' && Enum.TryParse(t[i][1..], out KeyCode h)) held.Add(h);
            else if (Enum.TryParse(t[i], out KeyCode k)) down.Add(k);
            else break;
        float F(int j) => float.Parse(t[i + j], CultureInfo.InvariantCulture);
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        try
        {
            switch (i < t.Length ? t[i] : "")
            {
                case "": break;
                case "at": Player.Local.transform.position = new Vector3(F(1), F(2), F(3)); break;
                case "look": Camera.main.transform.forward = new Vector3(F(1), F(2), F(3)) - Camera.main.transform.position; break;
                case "give": inv.AddItemToInventory(Registry.GetItem<ItemDefinition>(t[i + 1]).GetDefaultInstance(int.Parse(t[i + 2]))); break;
                case "hold": inv.Equipped = Array.FindIndex(inv.Slots, s => s?.ID == t[i + 1]); break;
                case "cash": NetworkSingleton<MoneyManager>.Instance.cashBalance = F(1); break;
                // The wait command turns seconds into a fixed 30 frames per second, so "wait 2"
                // runs 60 frames; a real Unity game runs its frames at a variable rate.
                case "wait": frames = (int)MathF.Round(F(1) * 30f); break;
                case "newgame": World.Unload(); Loader.Frame([], []); World.Load(); break;
                case "show": Show(); break;
                default: throw new ArgumentException("unknown command");
            }
        }
        catch (Exception e) { World.Print($"? {line} ({e.Message})"); return; }
        for (int f = 0; f < frames; f++) Loader.Frame(f == 0 ? down : [], [.. held, .. down]);
    }

    private static void Show()
    {
        var money = NetworkSingleton<MoneyManager>.Instance;
        World.Print($"cash ${money.cashBalance:N0}, net worth ${money.GetNetWorth():N0}");
        World.Print("pockets: " + string.Join(", ", PlayerSingleton<PlayerInventory>.Instance.Slots.Where(s => s != null).Select(s => $"{s.ID} x{s.Quantity}")));
        foreach (var p in Placement.All) World.Print($"placed {p.Spec.Name} at {p.Go.transform.position}, {Bricks(p.Go.transform)} bricks");
        foreach (var shop in UnityEngine.Object.FindObjectsOfType<Shop>())
            foreach (var l in shop.Listings) World.Print($"{shop.name}: {l.Item.Name} ${l.Price:N0} ({l.Tab})");
    }

    private static int Bricks(Transform t) => (t.name == "Cash Brick" ? 1 : 0) + Enumerable.Range(0, t.childCount).Sum(i => Bricks(t.GetChild(i)));
}
