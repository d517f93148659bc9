// Stand-in for the game's own types (Il2CppScheduleOne.*) and for S1API: what the mod touches, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Stubs;
using UnityEngine;

namespace Il2CppScheduleOne
{
    public static class Registry
    {
        private static readonly Dictionary<string, ItemDefinition> Items = new();
        public static void AddToRegistry(ItemDefinition def) => Items[def.ID] = def;
        public static T GetItem<T>(string id) where T : ItemDefinition => Items.GetValueOrDefault(id) as T;
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    public class PlayerSingleton<T> where T : UnityEngine.Object { public static T Instance => UnityEngine.Object.FindObjectOfType<T>(); }
    public class NetworkSingleton<T> where T : UnityEngine.Object { public static T Instance => UnityEngine.Object.FindObjectOfType<T>(); }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition
    {
        public string ID, Name, Description;
        public int StackLimit = 10;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity = 1) => new() { Definition = this, Quantity = quantity };
    }

    public class StorableItemDefinition : ItemDefinition { public float BasePurchasePrice, ResellMultiplier = 0.5f; }

    public class ItemInstance { public ItemDefinition Definition; public int Quantity; public string ID => Definition.ID; }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour { public static Player Local => FindObjectOfType<Player>(); }

    // Nine slots, each one item up to its StackLimit; Equipped is the slot in hand, -1 for none.
    public class PlayerInventory : MonoBehaviour
    {
        public readonly ItemInstance[] Slots = new ItemInstance[9];
        public int Equipped = -1;
        public ItemInstance EquippedItem => Equipped >= 0 ? Slots[Equipped] : null;

        public uint GetAmountOfItem(string id) => (uint)Slots.Where(s => s?.ID == id).Sum(s => s.Quantity);

        public bool CanItemFitInInventory(ItemInstance item, int quantity = 1) =>
            Slots.Sum(s => s == null ? item.Definition.StackLimit : s.ID == item.ID ? item.Definition.StackLimit - s.Quantity : 0) >= quantity;

        // Its own stacks first, then empty slots; what doesn't fit is lost.
        public void AddItemToInventory(ItemInstance item)
        {
            int left = item.Quantity;
            for (int pass = 0; pass < 2; pass++)
                for (int i = 0; i < Slots.Length && left > 0; i++)
                {
                    if (pass == 0 ? Slots[i]?.ID != item.ID : Slots[i] != null) continue;
                    Slots[i] ??= item.Definition.GetDefaultInstance(0);
                    int n = Math.Min(left, item.Definition.StackLimit - Slots[i].Quantity);
                    Slots[i].Quantity += n;
                    left -= n;
                }
        }

        public void RemoveAmountOfItem(string id, uint amount)
        {
            if (GetAmountOfItem(id) < amount) throw new InvalidOperationException($"only {GetAmountOfItem(id)} of {id}");
            for (int i = Slots.Length - 1; i >= 0 && amount > 0; i--)
            {
                if (Slots[i]?.ID != id) continue;
                int n = (int)Math.Min(amount, (uint)Slots[i].Quantity);
                amount -= (uint)n;
                if ((Slots[i].Quantity -= n) == 0) Slots[i] = null;
            }
        }
    }
}

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager : MonoBehaviour
    {
        public class FloatContainer { public float value; public void ChangeValue(float amount) => value += amount; }

        public float cashBalance;
        public Il2CppSystem.Action<FloatContainer> onNetworthCalculation;

        public float GetNetWorth()
        {
            var c = new FloatContainer { value = cashBalance };
            onNetworthCalculation?.Invoke(c);
            return c.value;
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : MonoBehaviour
    {
        public void SendNotification(string title, string subtitle, Sprite icon) =>
            World.Print($"notification: {title} | {subtitle} | {icon?.name ?? "no icon"}");
    }

    // Named by its GameObject.
    public class Shop : MonoBehaviour { public readonly List<ShopListing> Listings = new(); }

    public record ShopListing(ItemDefinition Item, float Price, string Tab);
}

namespace Il2CppScheduleOne.Instancing
{
    public class InstancingManager : MonoBehaviour { public readonly List<InstanceObjectData> BackedInstanceObjects = new(); }

    public record InstanceObjectData(string Id, Texture2D PositionData, int InstanceCount);
}

namespace Il2CppScheduleOne.Map
{
    public class FoliageRustleSound : MonoBehaviour { }
}

namespace S1API.Money
{
    public static class Money
    {
        public static float GetCashBalance() => NetworkSingleton<MoneyManager>.Instance.cashBalance;

        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) =>
            NetworkSingleton<MoneyManager>.Instance.cashBalance += amount;
    }
}
