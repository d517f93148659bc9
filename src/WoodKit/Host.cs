/*
 * Drives the kit from the mod's hooks. Init stores the logger, title and reset callback and
 * creates the dev keys setting. Update runs each frame and tells entering a world from leaving it
 * by whether a local player exists. On entry it runs Registration once and shows WhereToBuyNote;
 * on exit it clears the mod's, TreeCut's and Placement's state. While in a world it steps tree
 * cutting and placement and keeps the hint that DrawHint shows during the GUI pass.
 */
using System;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace WoodKit;

/// <summary>Runs the kit for a mod: its settings, the start and end of each world, and each frame.</summary>
public static class Host
{
    public static bool Ok { get; set; }
    public static string WhereToBuyNote { get; set; }

    private static string _title, _hint;
    private static Action _reset;
    private static bool _inWorld;

    public static void Init(MelonMod mod, string id, string title, string prefix, Action onWorld, Action onFrame, Action reset)
    {
        Kit.Log = mod.LoggerInstance;
        (_title, _reset) = (title, reset);
        FortifyApi.DevKeysSetting = MelonPreferences.CreateCategory(id, title).CreateEntry("DevKeys", false, "Dev keys", "Keys that give cash, bricks and items, for testing.");
    }

    public static bool Update()
    {
        _hint = null;
        // _hint is cleared first, so when Ok is unset or no world is loaded, no old hint lingers
        // on screen.
        if (!Ok) return false;
        if (!FortifyApi.InGame)
        {
            // Leaving a world: everything placed in it is gone.
            if (_inWorld) { _inWorld = false; _reset?.Invoke(); TreeCut.Reset(); Placement.All.Clear(); }
            return false;
        }
        if (!_inWorld)
        {
            _inWorld = true;
            Registration.Run();
            if (WhereToBuyNote != null) FortifyApi.Notify(_title, WhereToBuyNote);
        }
        TreeCut.Update();
        _hint = Placement.Step();
        // The give key with either Ctrl held is left alone. Otherwise each press adds one of every
        // catalog item, sold or not.
        if (FortifyApi.DevKeys && FortifyApi.KeyDown(Kit.DevGiveKey) && !FortifyApi.KeyHeld(KeyCode.LeftControl) && !FortifyApi.KeyHeld(KeyCode.RightControl))
            foreach (var s in Catalog.Items) PlayerSingleton<PlayerInventory>.Instance?.AddItemToInventory(Registry.GetItem<ItemDefinition>(s.Id).GetDefaultInstance(1));
        return true;
    }

    public static void DrawHint()
    {
        if (_hint != null) GUI.Label(new Rect(20f, 20f, 1200f, 60f), _hint);
    }
}
