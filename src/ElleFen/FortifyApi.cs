/*
 * Thin static helpers that forward to Unity and the loader: key checks go to Unity's Input,
 * logging goes to the logger that Host.Init stores in Kit.Log, and notifications go to the game's
 * notification manager. Notify adds an icon only after SetNotifyIcon has named an item and
 * Registration reports it registered; otherwise it sends a null icon. DevKeys stays false until
 * Host.Init has created the setting.
 */
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using WoodKit;

namespace ElleFen;

/// <summary>Small helpers over the loader and the game: keys, the log, notifications and the dev keys setting.</summary>
public static class FortifyApi
{
    private static string _iconId;
    internal static MelonPreferences_Entry<bool> DevKeysSetting;

    public static KeyCode UseKey => KeyCode.E;
    public static bool DevKeys => DevKeysSetting != null && DevKeysSetting.Value;
    public static bool InGame => Player.Local != null;

    public static void Log(string text) => Kit.Log?.Msg(text);
    public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);
    public static bool KeyHeld(KeyCode key) => Input.GetKey(key);

    public static void SetNotifyIcon(string itemId) => _iconId = itemId;

    public static void Notify(string title, string text)
    {
        var icon = _iconId != null && Registration.Registered ? Registry.GetItem<ItemDefinition>(_iconId)?.Icon : null;
        NetworkSingleton<NotificationsManager>.Instance?.SendNotification(title, text, icon);
    }
}
