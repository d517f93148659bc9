/*
 * Runs once per frame from Host.Update. Step casts a ray from the main camera and then does one of
 * three things: it places the equipped catalog item on a fitting floor or wall, calls the use
 * handler of the placed object being aimed at, or times a held right click to pick that object up.
 * All is the one list of placed objects, and the mod hears about changes to it through Created and
 * Removed. Each Placed keeps its spec, its model and whatever State the mod attaches.
 */
using System.Collections.Generic;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WoodKit;

/// <summary>Placing a held item on the floor or a wall, using what is placed, and picking it back up.</summary>
public static class Placement
{
    public sealed class Placed
    {
        public ItemSpec Spec;
        public GameObject Go;
        public object State;
    }

    public static readonly List<Placed> All = new();

    private static Placed _pressed;
    private static float _pressedFor;

    /// <summary>A ray along the camera within reach, through the player's own colliders.</summary>
    public static bool Aim(Camera cam, float reach, Player player, out RaycastHit hit)
    {
        var from = cam.transform.position;
        var dir = cam.transform.forward;
        // When the ray hits the player's own collider, it restarts just past the hit with the
        // reach reduced. For example, reach 4 and a hit at 0.5 leave 3.49. Aim fails once nothing
        // else lies within the remaining reach.
        while (Physics.Raycast(from, dir, out hit, reach))
        {
            if (player == null || !hit.collider.transform.IsChildOf(player.transform)) return true;
            from = hit.point + dir * 0.01f;
            reach -= hit.distance + 0.01f;
        }
        return false;
    }

    /// <summary>
    /// A collider counts as part of an object when it is on the model root or anywhere beneath it.
    /// Objects whose model has been destroyed are skipped.
    /// </summary>
    public static Placed FindPlaced(Collider collider) => All.Find(p => p.Go != null && collider.transform.IsChildOf(p.Go.transform));

    internal static string Step()
    {
        var cam = Camera.main;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        if (cam == null || inv == null) return null;
        string hint = null;
        var spec = Catalog.Items.Find(s => s.Id == inv.EquippedItem?.ID);
        // A custom handler takes over the whole frame for that item: no aiming, use or pick-up
        // runs.
        if (spec != null && Kit.CustomPlace.TryGetValue(spec.Id, out var custom))
        {
            custom(spec, cam, Player.Local, out hint);
            return hint;
        }
        var placed = Aim(cam, 4f, Player.Local, out var hit) ? FindPlaced(hit.collider) : null;
        // A floor faces up, a wall sideways.
        if (spec != null && hit.collider != null && placed == null && (spec.Kind == PlaceKind.Ground ? hit.normal.y > 0.7f : Mathf.Abs(hit.normal.y) < 0.3f))
        {
            // Placing takes priority: while a placeable item is held over open floor or wall, the
            // use handler and the pick-up timer do not run that frame.
            if (FortifyApi.KeyDown(KeyCode.Mouse0)) Place(spec, hit, cam, inv);
            return "[Left Click] Place " + spec.Name;
        }
        if (placed != null && Kit.Use.TryGetValue(placed.Spec.Id, out var use)) use(placed, hit, out hint);
        // Right Click held for a second on the same object picks it up.
        _pressedFor = placed != null && placed == _pressed && FortifyApi.KeyHeld(KeyCode.Mouse1) ? _pressedFor + Time.deltaTime : 0f;
        // Remembering this frame's object means that looking away, or at another object, restarts
        // the count on the next frame.
        _pressed = placed;
        if (_pressedFor >= 1f)
        {
            // The timer resets before PickUp, so a refused pick-up needs another full second of
            // holding.
            _pressedFor = 0f;
            PickUp(placed, inv);
        }
        return hint;
    }

    private static void Place(ItemSpec spec, RaycastHit hit, Camera cam, PlayerInventory inv)
    {
        inv.RemoveAmountOfItem(spec.Id, 1);
        var t = spec.BuildModel().transform;
        float yaw = cam.transform.eulerAngles.y, step = spec.RotateStep;
        // On the floor: lifted to fit and turned with the player; on a wall: facing out of it.
        t.position = spec.Kind == PlaceKind.Ground ? hit.point + Vector3.up * spec.FitLift : hit.point;
        // Wall yaw comes from the surface normal: normal (1,0,0) gives 90°. Floor yaw snaps to
        // RotateStep: step 90 and yaw 130 give round(1.44) × 90 = 90. A step of 0 keeps the
        // camera's yaw.
        t.eulerAngles = new Vector3(0, spec.Kind == PlaceKind.Wall ? Mathf.Atan2(hit.normal.x, hit.normal.z) * Mathf.Rad2Deg
            : step > 0f ? Mathf.Round(yaw / step) * step : yaw, 0);
        var placed = new Placed { Spec = spec, Go = t.gameObject };
        All.Add(placed);
        Kit.Created?.Invoke(placed);
    }

    private static void PickUp(Placed placed, PlayerInventory inv)
    {
        var item = Registry.GetItem<ItemDefinition>(placed.Spec.Id)?.GetDefaultInstance(1);
        // CanPickUp is asked last, so its refusal notice shows only when the item is registered
        // and fits. Nothing changes unless all three checks pass.
        if (item == null || !inv.CanItemFitInInventory(item, 1) || Kit.CanPickUp?.Invoke(placed) == false) return;
        Kit.Removed?.Invoke(placed);
        All.Remove(placed);
        Object.Destroy(placed.Go);
        inv.AddItemToInventory(item);
    }
}
