/*
 * Runs the cash counter machines. Each counter placed in the world gets a Machine record, stored
 * both on the placement's State and in a shared list. TryUse builds the on-screen hint and, on a
 * key press, calls Count or Break. Those move money between the cash balance and brick items, then
 * call Busy. Busy sets a deadline and plays the sound. Update, called each frame, animates every
 * machine until its deadline passes and switches the lamp through Show only when the on/off state
 * changes.
 */
using System;
using System.Collections.Generic;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using WoodKit;
using static WoodKit.Placement;

namespace MoneyRoomMod;

/// <summary>The cash counter.
///
/// E counts $10,000 of your cash into a strapped brick in your hand, R breaks a brick back into cash. Shift does as many as
/// your pockets hold.
///
/// While it runs, the rollers turn, the feed blade dips and the lamp is lit: 1.2 seconds for one brick and a quarter second
/// for each one after it, four seconds at most. No animation clips.</summary>
internal static class Counter
{
    /// <summary>
    /// Per-counter runtime state. FeedHome is the feed blade's rest position. LampOn is the lamp's
    /// own material, swapped with MoneyModels.LampOff while idle.
    /// </summary>
    private sealed class Machine
    {
        public Placed P;
        public Transform[] Rollers;
        public Transform Feed;
        public Vector3 FeedHome;
        public Renderer Lamp;
        public Material LampOn;
        /// <summary>
        /// Time.time at which the running animation stops; the default of zero leaves a new machine
        /// idle.
        /// </summary>
        public float BusyUntil;
        /// <summary>
        /// The last state pushed through Show, so Update swaps materials only on a change;
        /// OnCreated immediately shows the machine as off.
        /// </summary>
        public bool ShownOn = true;
    }

    private static readonly List<Machine> All = new();

    /// <summary>New game: money and placements both go.</summary>
    public static void Reset() => All.Clear();

    public static void OnCreated(Placed p)
    {
        // Only counter placements with a live GameObject get a machine. Missing Rollers, Feed or
        // Lamp parts leave those fields null, and Update and Show skip them.
        if (p?.Spec?.Id != MoneyCore.CounterId || p.Go == null) return;
        var m = new Machine { P = p };
        var rollers = MoneyModels.Find(p.Go.transform, "Rollers");
        if (rollers != null)
        {
            var list = new List<Transform>();
            for (int i = 0; i < rollers.childCount; i++) list.Add(rollers.GetChild(i));
            m.Rollers = list.ToArray();
        }
        m.Feed = MoneyModels.Find(p.Go.transform, "Feed");
        if (m.Feed != null) m.FeedHome = m.Feed.localPosition;
        var lamp = MoneyModels.Find(p.Go.transform, "Lamp");
        if (lamp != null)
        {
            m.Lamp = lamp.GetComponentInChildren<Renderer>();
            if (m.Lamp != null) m.LampOn = m.Lamp.sharedMaterial;
        }
        // Storing the machine on the placement lets TryUse and OnRemoved find it again.
        p.State = m;
        All.Add(m);
        Show(m, false);
    }

    /// <summary>
    /// Dropping the machine from All stops Update from animating a removed counter.
    /// </summary>
    public static void OnRemoved(Placed p) { if (p?.State is Machine m) All.Remove(m); }

    public static float Cash
    {
        // Any failure reading the balance reads as zero cash, which turns counting off in TryUse.
        get { try { return S1API.Money.Money.GetCashBalance(); } catch { return 0f; } }
    }

    /// <summary>E counts cash into bricks, R breaks bricks into cash. Holding Shift makes as many as you can.</summary>
    public static bool TryUse(Placed p, RaycastHit hit, out string hint)
    {
        hint = null;
        // Returns false only when the placement carries no machine. Otherwise it returns true
        // every frame, whether or not a key was pressed, so the caller shows the hint.
        if (!(p.State is Machine m)) return false;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        uint held = 0;
        try { held = inv != null ? inv.GetAmountOfItem(MoneyCore.BrickId) : 0; } catch { }
        float cash = Cash;
        int stacked = Stacks.TotalBricks;

        var prompts = new List<string>();
        if (cash >= MoneyCore.BrickValue) prompts.Add($"[{FortifyApi.UseKey}] Count $10,000 into a brick");
        else prompts.Add("Needs $10,000 cash to make a brick");
        if (held > 0) prompts.Add("[R] Break a brick into cash");
        prompts.Add("(Shift: as many as you can)");

        string room = stacked > 0 ? ", " + Stacks.Money(stacked) + " stacked in your money room" : "";
        hint = $"Cash Counter: ${cash:N0} cash on you, {held} brick{(held == 1 ? "" : "s")}{room}" +
               $"    {string.Join("    ", prompts)}" +
               "    [Hold Right Click] Pick up";

        // With Shift held, Count is asked for int.MaxValue bricks and stops by itself when cash or
        // pocket space runs out, while Break takes every brick held. If both E and R are pressed
        // in the same frame and cash allows, E wins.
        bool big = FortifyApi.KeyHeld(KeyCode.LeftShift) || FortifyApi.KeyHeld(KeyCode.RightShift);
        if (FortifyApi.KeyDown(FortifyApi.UseKey) && cash >= MoneyCore.BrickValue) Count(m, inv, big ? int.MaxValue : 1);
        else if (FortifyApi.KeyDown(KeyCode.R) && held > 0) Break(m, inv, big ? (int)held : 1);
        return true;
    }

    private static void Count(Machine m, PlayerInventory inv, int want)
    {
        var def = Registry.GetItem<ItemDefinition>(MoneyCore.BrickId);
        if (inv == null || def == null) return;
        int made = 0;
        // Each pass checks pocket space before taking cash, so a brick is never paid for without a
        // slot. For example, $35,000 with room for five bricks yields three and leaves $5,000. The
        // two flags passed to ChangeCashBalance are true only for the first brick of a batch.
        while (made < want && Cash >= MoneyCore.BrickValue)
        {
            var inst = def.GetDefaultInstance(1);
            if (inst == null || !inv.CanItemFitInInventory(inst, 1)) break;
            try { S1API.Money.Money.ChangeCashBalance(-MoneyCore.BrickValue, made == 0, made == 0); }
            catch (Exception e) { Kit.Log?.Warning("Money Room: couldn't take the cash (" + e.Message + ")."); break; }
            inv.AddItemToInventory(inst);
            made++;
        }
        if (made == 0) { FortifyApi.Notify("Money Room", "No room in your pockets for a brick."); return; }
        Busy(m, made);
        // One brick is heard in the slot; with several, say how many.
        if (made > 1) FortifyApi.Notify("Money Room", $"Counted ${made * (long)MoneyCore.BrickValue:N0} into {made} bricks.");
    }

    private static void Break(Machine m, PlayerInventory inv, int n)
    {
        if (inv == null || n <= 0) return;
        try
        {
            // Bricks are removed before the cash is paid; n bricks return n × $10,000, so 3 give
            // $30,000.
            inv.RemoveAmountOfItem(MoneyCore.BrickId, (uint)n);
            S1API.Money.Money.ChangeCashBalance(n * MoneyCore.BrickValue, true, true);
        }
        catch (Exception e) { Kit.Log?.Warning("Money Room: couldn't break the brick (" + e.Message + ")."); return; }
        Busy(m, n);
    }

    private static void Busy(Machine m, int bricks)
    {
        // Run time is 1.2 s plus 0.25 s per extra brick, capped at 4 s. One brick gives 1.2 s,
        // five give 2.2 s, and thirteen or more hit the cap.
        m.BusyUntil = Time.time + Mathf.Min(4f, 1.2f + 0.25f * (bricks - 1));
        Sounds.Count(m.P.Go.transform.position, m.BusyUntil - Time.time);
        Show(m, true);
    }

    public static void Update()
    {
        float dt = Time.deltaTime, now = Time.time;
        foreach (var m in All)
        {
            if (m.P?.Go == null) continue;
            bool on = now < m.BusyUntil;
            if (on)
            {
                // Rollers turn 900 degrees a second about their local X axis. The feed blade bobs
                // between its rest position and 0.004 units below it, about eleven times a second
                // (70 rad/s).
                if (m.Rollers != null) foreach (var r in m.Rollers) if (r != null) r.Rotate(Vector3.right, 900f * dt, Space.Self);
                if (m.Feed != null) m.Feed.localPosition = m.FeedHome + Vector3.down * (0.004f * (Mathf.Sin(now * 70f) * 0.5f + 0.5f));
            }
            if (on != m.ShownOn) Show(m, on);
        }
    }

    private static void Show(Machine m, bool on)
    {
        m.ShownOn = on;
        // With no captured lamp material the lamp stays on LampOff. Turning off also parks the
        // feed blade at its rest position.
        if (m.Lamp != null) m.Lamp.sharedMaterial = on && m.LampOn != null ? m.LampOn : MoneyModels.LampOff;
        if (!on && m.Feed != null) m.Feed.localPosition = m.FeedHome;
    }
}
