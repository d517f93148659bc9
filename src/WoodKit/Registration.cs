using System;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI;
using UnityEngine;

namespace WoodKit;

/// <summary>Puts the catalog into the game's registry, and into the hardware shops of each world.</summary>
public static class Registration
{
    private static readonly string[] Shops = { "Dan's Hardware", "Handy Hank's Hardware" };

    public static bool Registered { get; private set; }

    internal static void Run()
    {
        foreach (var s in Registered ? [] : Catalog.Items)
        {
            var icon = new Texture2D(1, 1);
            icon.SetPixel(0, 0, s.IconColor);
            icon.Apply();
            var sprite = Sprite.Create(icon, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = s.Id;
            // The multiplier is read once, here, so a changed setting waits for a restart.
            Registry.AddToRegistry(new StorableItemDefinition { ID = s.Id, Name = s.Name, Description = s.Description,
                StackLimit = s.StackLimit, Icon = sprite, BasePurchasePrice = s.Price * Kit.PriceMultiplier() });
        }
        Registered = true;
        foreach (var shop in UnityEngine.Object.FindObjectsOfType<Shop>())
        {
            // Sold in the tab that has the storage rack.
            var rack = Array.IndexOf(Shops, shop.name) < 0 ? null : shop.Listings.Find(l => l.Item.Name.Contains("Storage Rack"));
            foreach (var s in rack == null ? [] : Catalog.Items.FindAll(s => !s.NotSold))
            {
                var def = Registry.GetItem<StorableItemDefinition>(s.Id);
                shop.Listings.Add(new ShopListing(def, def.BasePurchasePrice, rack.Tab));
            }
        }
    }
}
