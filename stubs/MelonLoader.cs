// Stand-in for MelonLoader: the mod base class, its logger and preferences, and the loader's own part, which finds a mod
// by its MelonInfo, starts it and runs its frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Stubs;
using UnityEngine;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public readonly Type SystemType;
    public readonly string Name;

    /// <summary>
    /// The version and author are dropped here; MelonLoader's attribute keeps them.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author)
    {
        SystemType = type;
        Name = name;
    }
}

public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; internal set; }
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnGUI() { }
}

public static class MelonLogger
{
    public sealed class Instance(string name)
    {
        public void Msg(string text) => World.Print($"[{name}] {text}");
        public void Warning(string text) => World.Print($"[{name}] Warning: {text}");
        public void Error(string text) => World.Print($"[{name}] Error: {text}");
    }
}

public static class MelonPreferences
{
    private static readonly Dictionary<string, MelonPreferences_Category> Categories = new();
    /// <summary>
    /// Replaces any category already made under that identifier; MelonLoader returns the existing
    /// one.
    /// </summary>
    public static MelonPreferences_Category CreateCategory(string identifier, string displayName) => Categories[identifier] = new(identifier);
    public static MelonPreferences_Category GetCategory(string identifier) => Categories.GetValueOrDefault(identifier);
}

public sealed class MelonPreferences_Category(string identifier)
{
    /// <summary>What UserData/MelonPreferences.cfg gives under [category] as "name = value", else the default.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string name, T defaultValue, string displayName = null, string description = null)
    {
        // Only reads the file and never writes it; MelonLoader also saves preferences back to it.
        var entry = new MelonPreferences_Entry<T> { Value = defaultValue };
        var path = Path.Combine("UserData", "MelonPreferences.cfg");
        string section = null;
        foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
        {
            var pair = line.Split('=', 2);
            if (line.Trim().StartsWith('[')) section = line.Trim().Trim('[', ']');
            else if (section == identifier && pair.Length == 2 && pair[0].Trim() == name)
                entry.Value = (T)Convert.ChangeType(pair[1].Trim().Trim('"'), typeof(T), CultureInfo.InvariantCulture);
        }
        return entry;
    }
}

public sealed class MelonPreferences_Entry<T> { public T Value; }

public static class Loader
{
    private static readonly List<MelonMod> Mods = new();
    private static string _hint;

    public static void Load(Assembly assembly)
    {
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        if (info == null) return;
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        Mods.Add(mod);
        mod.OnInitializeMelon();
    }

    public static void Frame(ICollection<KeyCode> down, ICollection<KeyCode> held)
    {
        Time.deltaTime = 1f / 30f;
        Time.time += Time.deltaTime;
        Input.Down = down;
        Input.Held = held;
        foreach (var m in Mods) m.OnUpdate();
        GUI.Text = null;
        foreach (var m in Mods) m.OnGUI();
        if (GUI.Text != _hint && (_hint = GUI.Text) != null) World.Print("hint: " + _hint);
    }
}
