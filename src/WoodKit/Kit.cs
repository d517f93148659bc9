/*
 * Shared definitions between the kit and a mod. ItemSpec describes one item, and Catalog holds the
 * list that Host and Placement read. Kit holds the static hooks a mod fills in, keyed by item id
 * for use and for custom placing. Placement calls Use on an aimed-at object and calls CustomPlace
 * in place of its own placing. It invokes Created and Removed around placing and picking up, and
 * CanPickUp before a pick-up.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using static WoodKit.Placement;

namespace WoodKit;

public enum PlaceKind { Ground, Wall }

public sealed class ItemSpec
{
    public string Id, Name, Description;
    public PlaceKind Kind;
    public float Price, RotateStep, FitLift;
    public int StackLimit;
    public Color IconColor;
    public Func<GameObject> BuildModel;
    public bool NotSold;
}

public static class Catalog
{
    public static readonly List<ItemSpec> Items = new();
    public static void Add(ItemSpec spec) => Items.Add(spec);
}

public delegate bool UseHandler(Placed placed, RaycastHit hit, out string hint);

public delegate bool PlaceHandler(ItemSpec spec, Camera cam, Player player, out string hint);

public static class Kit
{
    public static MelonLogger.Instance Log;
    public static Func<float> PriceMultiplier = () => 1f;
    public static KeyCode DevGiveKey;
    public static readonly Dictionary<string, UseHandler> Use = new();
    public static readonly Dictionary<string, PlaceHandler> CustomPlace = new();
    public static Action<Placed> Created, Removed;
    /// <summary>Asked once a pick-up has been held long enough; null allows all.</summary>
    public static Func<Placed, bool> CanPickUp;
}
