/*
 * Mod entry point. At load it registers the counter, pallet, shelf and brick items with their
 * model builders, wires the use handlers and create/remove events to Counter and Stacks, and sets
 * how a carried brick behaves. Every frame it first lets Host.Update decide whether to run. It
 * then finishes two deferred steps once their targets exist: pricing the brick item after
 * registration, and hooking net-worth calculation once the money manager is up. Reset clears both
 * modules and the hook flag, so the net-worth hook is installed again in the next world.
 */
using System;
using ElleFen;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using WoodKit;
using static WoodKit.Placement;

[assembly: MelonInfo(typeof(MoneyRoomMod.MoneyCore), "Money Room", "1.0.0", "ElleFen")]

namespace MoneyRoomMod;

/// <summary>The money room: a cash counter, a money pallet and a money shelf for cash bricks worth $10,000 each. Stacked
/// bricks count toward the player's net worth.</summary>
public sealed class MoneyCore : MelonMod
{
    internal const string CounterId = "mr_counter";
    internal const string PalletId = "mr_pallet";
    internal const string ShelfId = "mr_shelf";
    internal const string BrickId = "mr_brick";
    /// <summary>
    /// Every brick is exchanged and valued at this amount: in the counter, as the catalog price and
    /// in net worth.
    /// </summary>
    internal const float BrickValue = 10000f;

    /// <summary>
    /// Passed to Host.Init as its reset action. Clearing _hooked makes OnUpdate hook the next
    /// world's money manager.
    /// </summary>
    internal static void Reset()
    {
        Counter.Reset();
        Stacks.Reset();
        _hooked = false;
    }

    private static MelonPreferences_Entry<float> _price;
    private static bool _valued;
    private static bool _hooked;
    /// <summary>
    /// Created once and reused, so every hook combines the same converted delegate.
    /// </summary>
    private static Il2CppSystem.Action<MoneyManager.FloatContainer> _netCb;

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "MoneyRoom", "Money Room", "mr_", null, null, Reset);

            Host.WhereToBuyNote = "The Cash Counter, Money Pallet and Money Shelf are for sale at Dan's Hardware and Handy Hank's Hardware, in the same tab as the storage racks.";

            _price = MelonPreferences.GetCategory("MoneyRoom")
                .CreateEntry<float>("PriceMultiplier", 1f,
                    "Price multiplier",
                    "Multiplies the shop prices of the counter, pallet and shelf (1 = normal, 0 = free). Applies after a game restart.");
            // Read at each call, so it follows the preference entry, falling back to 1 if the
            // entry wasn't created.
            Kit.PriceMultiplier = () => _price?.Value ?? 1f;
            Kit.DevGiveKey = KeyCode.Alpha9;
            FortifyApi.SetNotifyIcon(BrickId);

            Catalog.Add(new ItemSpec { Id = CounterId, Name = "Cash Counter",
                Kind = PlaceKind.Ground, Price = 3000f, RotateStep = 90f, StackLimit = 2,
                IconColor = new Color(0.10f, 0.10f, 0.12f),
                BuildModel = MoneyModels.Counter, FitLift = 0.1f,
                Description = "A bill counter on a steel cart. Press E to count $10,000 of your cash into a strapped Cash Brick, R to break a brick back into cash. Hold Shift to do as many as you can."
            });
            Catalog.Add(new ItemSpec { Id = PalletId, Name = "Money Pallet",
                Kind = PlaceKind.Ground, Price = 400f, RotateStep = 90f, StackLimit = 4,
                IconColor = new Color(0.33f, 0.21f, 0.1f),
                BuildModel = MoneyModels.Pallet, FitLift = 0.05f,
                Description = "A wooden pallet for your cash bricks. It holds 120 ($1,200,000), stacked five layers high. Press E to stack the bricks you're carrying, R to take one back."
            });
            Catalog.Add(new ItemSpec { Id = ShelfId, Name = "Money Shelf",
                Kind = PlaceKind.Wall, Price = 300f, RotateStep = 0f, StackLimit = 4,
                IconColor = new Color(0.5f, 0.52f, 0.54f),
                BuildModel = MoneyModels.Shelf,
                Description = "Three steel shelves for the wall that hold 24 cash bricks ($240,000) on show. Press E to stack your bricks, R to take one back."
            });
            Catalog.Add(new ItemSpec { Id = BrickId, Name = "Cash Brick",
                Kind = PlaceKind.Ground, Price = BrickValue, RotateStep = 0f,
                StackLimit = 10, NotSold = true,
                IconColor = new Color(0.36f, 0.42f, 0.3f),
                BuildModel = MoneyModels.Brick,
                Description = "$10,000 in twenties, strapped and wrapped. Stack it on a Money Pallet or Money Shelf, or break it back into cash at a Cash Counter."
            });
            // Pallet and shelf share one handler. The brick has no Use entry; while carried it is
            // handled by Holding through CustomPlace.
            Kit.Use[CounterId] = Counter.TryUse;
            Kit.Use[PalletId] = Stacks.TryUse;
            Kit.Use[ShelfId] = Stacks.TryUse;
            Kit.Created += Counter.OnCreated;
            Kit.Created += Stacks.OnCreated;
            Kit.Removed += Counter.OnRemoved;
            Kit.Removed += Stacks.OnRemoved;
            Kit.CanPickUp = Stacks.CanPickUp;
            Kit.CustomPlace[BrickId] = Holding;

            // Set only after every registration above succeeded; OnGUI draws nothing until it is
            // true.
            Host.Ok = true;
            LoggerInstance.Msg("Money Room loaded. The Cash Counter, Money Pallet and Money Shelf are at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (Exception e)
        {
            LoggerInstance.Error("Money Room couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
        }
    }

    /// <summary>Holding a brick: point it at a counter, pallet or shelf to use it there.</summary>
    private static bool Holding(ItemSpec s, Camera cam, Player pl, out string hint)
    {
        hint = null;
        // The aim must reach within 3.5 units of the camera. There, a placement whose spec has a
        // Use handler that accepts the hit supplies the hint and handles input. Any other aim
        // falls back to the generic brick hint. The method returns true either way.
        if (Aim(cam, 3.5f, pl, out var hit))
        {
            var machine = FindPlaced(hit.collider);
            if (machine != null && Kit.Use.TryGetValue(machine.Spec.Id, out var use) && use(machine, hit, out hint)) return true;
        }
        hint = "Cash Brick ($10,000): stack it on a Money Pallet or Money Shelf, or break it into cash at a Cash Counter.";
        return true;
    }

    public override void OnUpdate()
    {
        if (!Host.Update()) return;
        try
        {
            // The brick's value is set once the items are registered, and net worth is hooked once the money manager exists.
            if (!_valued && Registration.Registered) Value();
            if (!_hooked) Hook();
            Counter.Update();
            // Dev shortcuts, active only when DevKeys is on and Ctrl is held. Ctrl+9 adds $100,000
            // cash, and Ctrl+0 calls Stacks.DevFill at the player's position.
            if (FortifyApi.DevKeys)
            {
                if (FortifyApi.KeyHeld(KeyCode.LeftControl) || FortifyApi.KeyHeld(KeyCode.RightControl))
                {
                    if (FortifyApi.KeyDown(KeyCode.Alpha9))
                    {
                        try { S1API.Money.Money.ChangeCashBalance(100000f, true, true); Kit.Log?.Msg("Dev: $100,000 cash."); } catch { }
                    }
                    if (FortifyApi.KeyDown(KeyCode.Alpha0) && Player.Local != null)
                        Stacks.DevFill(Player.Local.transform.position);
                }
            }
        }
        catch (Exception e)
        {
            // Throttles repeated errors to one warning per 30 seconds of unscaled time. _warnedAt
            // starts at -100, so the first error logs at once.
            if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; LoggerInstance.Warning("Money Room: " + e.Message); }
        }
    }

    private static float _warnedAt = -100f;

    private static void Value()
    {
        // Flagged before the attempt, so a failure is logged once rather than every frame.
        _valued = true;
        try
        {
            var def = Registry.GetItem<StorableItemDefinition>(BrickId);
            // Sets a resell multiplier of 1 and a base price equal to BrickValue on the registered
            // brick definition.
            if (def != null) { def.ResellMultiplier = 1f; def.BasePurchasePrice = BrickValue; }
        }
        catch (Exception e) { Kit.Log?.Warning("Money Room: brick value (" + e.Message + ")."); }
    }

    private static void Hook()
    {
        try
        {
            var net = NetworkSingleton<MoneyManager>.Instance;
            if (net == null) return; // world not up yet; try again
            // Marked done as soon as the manager exists, so a failure in the steps after it is not
            // retried.
            _hooked = true;
            // The callback passes the stacked value to the container: 3 stacked bricks give
            // ChangeValue(30000). Errors inside it are swallowed so they don't propagate into the
            // game's calculation.
            if (_netCb == null) _netCb = DelegateSupport.ConvertDelegate<Il2CppSystem.Action<MoneyManager.FloatContainer>>(
                new Action<MoneyManager.FloatContainer>(c => { try { c?.ChangeValue(Stacks.TotalBricks * BrickValue); } catch { } }));
            // An empty delegate is replaced outright. Otherwise the callback is combined with the
            // existing ones, which stay attached.
            net.onNetworthCalculation = net.onNetworthCalculation == null ? _netCb
                : Il2CppSystem.Delegate.Combine(net.onNetworthCalculation, _netCb).Cast<Il2CppSystem.Action<MoneyManager.FloatContainer>>();
        }
        catch (Exception e) { _hooked = true; Kit.Log?.Warning("Money Room: net worth (" + e.Message + ")."); } // one try, not every frame
    }

    public override void OnGUI()
    {
        if (!Host.Ok || !FortifyApi.InGame) return;
        Host.DrawHint();
    }
}
