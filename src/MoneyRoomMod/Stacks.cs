/*
 * Tracks every placed money pallet and shelf as a Rack, reached from its Placed record through
 * State, and shows the stored bricks as child models of the rack. OnCreated and OnRemoved add and
 * drop racks as placed objects appear and go. TryUse builds the hint and handles E and R on each
 * frame the rack is aimed at. CanPickUp refuses a rack that still holds bricks. The list is
 * static, so Reset must clear it when a world ends.
 */
using System;
using System.Collections.Generic;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using static WoodKit.Placement;

namespace MoneyRoomMod;

/// <summary>The money pallet (120 bricks, five layers of 24) and shelf (24, three shelves of 8). E stacks the bricks you
/// carry, R takes one back.</summary>
internal static class Stacks
{
    private sealed class Rack
    {
        public Placed P;
        public bool Pallet;
        public int Capacity => Pallet ? 120 : 24;
        public readonly List<GameObject> Bricks = new();
    }

    private static readonly List<Rack> All = new();

    public static void Reset() => All.Clear();

    public static int TotalBricks
    {
        get { int n = 0; foreach (var r in All) n += r.Bricks.Count; return n; }
    }

    /// <summary>
    /// Widens to long before multiplying, so a large BrickValue times 120 bricks cannot overflow
    /// int. N0 adds group separators: with a BrickValue of 1000, 3 bricks show as $3,000.
    /// </summary>
    public static string Money(int bricks) => $"${bricks * (long)MoneyCore.BrickValue:N0}";

    public static void OnCreated(Placed p)
    {
        if (p?.Go == null || (p.Spec.Id != MoneyCore.PalletId && p.Spec.Id != MoneyCore.ShelfId)) return;
        var r = new Rack { P = p, Pallet = p.Spec.Id == MoneyCore.PalletId };
        p.State = r;
        All.Add(r);
    }

    public static void OnRemoved(Placed p) { if (p?.State is Rack r) All.Remove(r); }

    public static bool TryUse(Placed p, RaycastHit hit, out string hint)
    {
        hint = null;
        if (!(p.State is Rack r)) return false;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        // fit is how many bricks can move now: the bricks carried, capped by the free space. For
        // example, 30 carried onto a pallet holding 100 gives min(30, 20) = 20. With no inventory,
        // fit is 0.
        int n = r.Bricks.Count, fit = Math.Min(inv != null ? (int)inv.GetAmountOfItem(MoneyCore.BrickId) : 0, r.Capacity - n);

        hint = $"{p.Spec.Name}: {n}/{r.Capacity} bricks, {Money(n)}";
        if (fit > 0) hint += $"    [{FortifyApi.UseKey}] Stack {fit} brick{(fit == 1 ? "" : "s")}";
        if (n > 0) hint += "    [R] Take a brick";
        hint += "    [Hold Right Click] Pick up";

        // E is tried first, and R only when E did nothing. The hint uses the counts from before
        // the action, so it shows the new numbers on the next frame.
        if (FortifyApi.KeyDown(FortifyApi.UseKey) && fit > 0) Stack(r, inv, fit);
        else if (FortifyApi.KeyDown(KeyCode.R) && n > 0) Take(r, inv);
        return true;
    }

    private static void Stack(Rack r, PlayerInventory inv, int n)
    {
        // Removes the bricks from the inventory first, then draws n of them. fit has already
        // capped n by both the bricks carried and the free space.
        inv.RemoveAmountOfItem(MoneyCore.BrickId, (uint)n);
        for (int i = 0; i < n; i++) Add(r);
        Sounds.Thud();
    }

    private static void Take(Rack r, PlayerInventory inv)
    {
        var brick = Registry.GetItem<ItemDefinition>(MoneyCore.BrickId)?.GetDefaultInstance(1);
        if (inv == null || brick == null) return;
        // Checks for room before touching the rack, so with full pockets the brick stays on the
        // rack and only a notice appears.
        if (!inv.CanItemFitInInventory(brick, 1)) { FortifyApi.Notify("Money Room", "No room in your pockets for a brick."); return; }
        inv.AddItemToInventory(brick);
        // Always takes the newest brick, the last in the list, so the index-based positions that
        // Add gave the remaining bricks stay correct.
        UnityEngine.Object.Destroy(r.Bricks[^1]);
        r.Bricks.RemoveAt(r.Bricks.Count - 1);
    }

    private static void Add(Rack r)
    {
        // The brick's index picks its slot. On a pallet, index 30 gives layer 30/24 = 1, row
        // 30%24/6 = 1 and column 30%6 = 0, so it sits at (-0.5, 0.25, -0.125). On a shelf, index 9
        // gives board 1 and column 1, so it sits at (-0.45, 0.065, 0.135).
        int i = r.Bricks.Count;
        var b = MoneyModels.Brick();
        b.transform.SetParent(r.P.Go.transform);
        // Pallet: rows of 6 by 4 bricks, 0.1 m a layer, from its top at 0.1 m. Shelf: 8 on each board, standing on it.
        b.transform.localPosition = r.Pallet
            ? new Vector3(-0.5f + i % 6 * 0.2f, 0.15f + i / 24 * 0.1f, -0.375f + i % 24 / 6 * 0.25f)
            : new Vector3(-0.63f + i % 8 * 0.18f, -0.5f + i / 8 * 0.5f + 0.065f, 0.135f);
        r.Bricks.Add(b);
    }

    public static bool CanPickUp(Placed p)
    {
        // The bricks are children of the rack's model, so picking up a loaded rack would destroy
        // them with it; this refusal prevents that.
        if (!(p?.State is Rack r) || r.Bricks.Count == 0) return true;
        FortifyApi.Notify("Money Room", $"Take the bricks off the {p.Spec.Name} first.");
        return false;
    }

    /// <summary>Dev key: fills every pallet and shelf within 10 m.</summary>
    public static void DevFill(Vector3 at)
    {
        int added = 0;
        foreach (var r in All)
        {
            if (r.P.Go == null || Vector3.Distance(r.P.Go.transform.position, at) > 10f) continue;
            // Fills each rack up to Capacity. added counts every new brick across all racks, so
            // one thud plays for the whole fill, and none plays if every rack was already full.
            for (; r.Bricks.Count < r.Capacity; added++) Add(r);
        }
        if (added > 0) Sounds.Thud();
    }
}
