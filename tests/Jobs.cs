/*
 * Drives the example host one input line at a time through Play.Line and checks what it printed
 * and the game state it left behind. The static constructor writes the preferences file before
 * Play.Start, so the mod reads those settings when it loads. All tests share one world, the static
 * World.Printed list and the singletons, which is why parallel runs are turned off and each test
 * begins with "newgame". Run slices out only the lines printed during its own call, and Counter
 * and Pallet are input scripts that get spread into longer runs.
 */
using System;
using System.IO;
using System.Linq;
using ElleFen;
using Game;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using MoneyRoomMod;
using Stubs;
using UnityEngine;
using WoodKit;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Frame lines through the example host, with PriceMultiplier 0.5 and the dev keys on.
public class Jobs
{
    static Jobs()
    {
        // Relative paths, including the UserData folder and its config, resolve under the test
        // binaries folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Directory.CreateDirectory("UserData");
        File.WriteAllText("UserData/MelonPreferences.cfg", "[MoneyRoom]\nPriceMultiplier = 0.5\nDevKeys = true");
        Play.Start();
    }

    /// <summary>
    /// Places a counter on the floor at (0, 0, 2) and then aims half a metre up, onto it, so that
    /// later keys act on the counter.
    /// </summary>
    static readonly string[] Counter = ["newgame", "give mr_counter 1", "hold mr_counter", "look 0 0 2", "Mouse0", "hold -", "look 0 0.5 2"];
    /// <summary>
    /// Has no "newgame", so callers add one. Its last look lands on the pallet, which the printout
    /// shows at (2, 0.05, 2).
    /// </summary>
    static readonly string[] Pallet = ["give mr_pallet 1", "hold mr_pallet", "look 2 0 2", "Mouse0", "hold -", "look 2 0.2 2"];
    static MoneyManager Money => NetworkSingleton<MoneyManager>.Instance;
    static uint Has(string id) => PlayerSingleton<PlayerInventory>.Instance.GetAmountOfItem(id);
    /// <summary>
    /// World.Load makes one rustle object per tree, so 4 means no tree is hidden.
    /// </summary>
    static int Rustles => Object.FindObjectsOfType<FoliageRustleSound>().Length;

    static string Run(params string[] lines)
    {
        // The count is taken first because Printed keeps growing across tests, and only lines
        // added by these inputs should be returned.
        int from = World.Printed.Count;
        foreach (var l in lines) Play.Line(l);
        return string.Join("\n", World.Printed.Skip(from));
    }

    [Fact]
    public void LoaderStartsTheMod() => Assert.Contains(World.Printed, l => l.StartsWith("[Money Room] Money Room loaded."));

    [Fact]
    public void HardwareShopsSellTheFixturesInTheRackTab()
    {
        var o = Run("newgame", "wait 1", "show");
        Assert.Contains("Dan's Hardware: Money Pallet $200 (Furniture)", o);
        Assert.Contains("Handy Hank's Hardware: Money Shelf $150 (Storage)", o);
        Assert.DoesNotContain("Cash Brick $", o);
        Assert.DoesNotContain("Gas-Mart: Money", o);
        Assert.Single(o.Split('\n'), l => l.Contains("in the same tab as the storage racks"));
    }

    [Fact]
    public void PlacesAndPicksUp()
    {
        // The "+" prefix holds Mouse1 while the rest of the line runs. Afterwards no placement is
        // left and the counter is back in the inventory.
        var o = Run([.. Counter, "+Mouse1 wait 1.1"]);
        Assert.Contains("hint: [Left Click] Place Cash Counter", o);
        Assert.Equal((0, 1u), (Placement.All.Count, Has("mr_counter")));
    }

    [Fact]
    public void ShelfGoesOnlyOnAWallAndCounterOnlyOnTheFloor()
    {
        // The shelf aimed at the floor and the counter aimed at the wall are both refused. Only
        // the shelf on the wall is placed: the wall box spans z 6 to 7, so its front face is at z
        // = 6, and the shelf turns 180° to face the player.
        Run("newgame", "give mr_shelf 1", "give mr_counter 1", "hold mr_shelf", "look 0 0 2", "Mouse0",
            "at 0 0 3", "hold mr_counter", "look 0 1.5 6", "Mouse0", "hold mr_shelf", "Mouse0");
        var shelf = Assert.Single(Placement.All).Go.transform;
        Assert.Equal((6f, 180f, 1u), (shelf.position.z, shelf.eulerAngles.y, Has("mr_counter")));
    }

    [Fact]
    public void CounterCountsCashIntoBricksAndBack()
    {
        var o = Run([.. Counter, "cash 35000", "+LeftShift E"]);
        // Shift+E counts as many bricks as the cash allows: 35,000 gives 3 bricks of 10,000 each,
        // with 5,000 left.
        Assert.Equal((3u, 5000f), (Has("mr_brick"), Money.cashBalance));
        Assert.Contains("sound: MR_Flutter", o);
        var lamp = MoneyModels.Find(Placement.All[0].Go.transform, "Lamp").GetComponentInChildren<Renderer>();
        // The lamp stays lit right after counting and switches back to the off material within 2
        // seconds.
        Assert.NotSame(MoneyModels.LampOff, lamp.sharedMaterial);
        Run("wait 2");
        Assert.Same(MoneyModels.LampOff, lamp.sharedMaterial);
        Run("R");
        // R turns one brick back into cash: 2 bricks left and 5,000 + 10,000 = 15,000.
        Assert.Equal((2u, 15000f), (Has("mr_brick"), Money.cashBalance));
    }

    [Fact]
    public void CounterNeedsCashAndPocketRoom()
    {
        Assert.Contains("Needs $10,000 cash", Run([.. Counter, "cash 5000", "E"]));
        // This run carries on the same game without "newgame". Thirty-six pallets fill the
        // pockets, so no brick is made and the 20,000 is untouched.
        Assert.Contains("No room in your pockets", Run("give mr_pallet 36", "cash 20000", "E"));
        Assert.Equal((0u, 20000f), (Has("mr_brick"), Money.cashBalance));
    }

    [Fact]
    public void PalletAndShelfStackTheCarriedBricksUpToTheirSize()
    {
        var o = Run(["newgame", .. Pallet, "give mr_brick 5", "E", "show", "R"]);
        Assert.Contains("hint: Money Pallet: 0/120 bricks, $0    [E] Stack 5 bricks", o);
        Assert.Contains("sound: MR_Thud", o);
        Assert.Contains("placed Money Pallet at (2, 0.05, 2), 5 bricks", o);
        Assert.Equal((1u, 4), (Has("mr_brick"), Stacks.TotalBricks));
        Run("give mr_brick 29", "give mr_shelf 1", "hold mr_shelf", "at 0 0 3", "look 0 1.5 6", "Mouse0", "hold -", "E");
        // With 30 bricks carried, 6 are left after stacking, so 24 went onto the shelf. The total
        // is then 4 + 24 = 28.
        Assert.Equal((6u, 28), (Has("mr_brick"), Stacks.TotalBricks));
        // Picking up the loaded shelf is refused, so both placements remain.
        Assert.Contains("Take the bricks off the Money Shelf first.", Run("+Mouse1 wait 1.1"));
        Assert.Equal(2, Placement.All.Count);
    }

    [Fact]
    public void HeldBrickUsesTheFixtureItIsAimedAt()
    {
        // Aiming at the wall first and then at the pallet shows that the held brick acts on the
        // fixture under the current aim.
        var o = Run(["newgame", .. Pallet, "give mr_brick 2", "look 0 1.6 5", "hold mr_brick", "look 2 0.2 2", "E"]);
        Assert.Contains("hint: Cash Brick ($10,000): stack it", o);
        Assert.Equal(2, Stacks.TotalBricks);
    }

    [Fact]
    public void StackedBricksAddToNetWorthAndBrickIsWorthItsCash()
    {
        Run(["newgame", .. Pallet, "give mr_brick 3", "E"]);
        var brick = Registry.GetItem<StorableItemDefinition>("mr_brick");
        // A resell multiplier of 1 means a brick sells back for its full 10,000.
        Assert.Equal((Money.cashBalance + 30000f, 10000f, 1f), (Money.GetNetWorth(), brick.BasePurchasePrice, brick.ResellMultiplier));
    }

    [Fact]
    public void DevKeysGiveCashItemsAndFillNearbyStacks()
    {
        Run("newgame", "+LeftControl Alpha9");
        Assert.Equal((150000f, 0u), (Money.cashBalance, Has("mr_counter")));
        Run("Alpha9");
        Assert.All(["mr_counter", "mr_pallet", "mr_shelf", "mr_brick"], id => Assert.Equal(1u, Has(id)));
        // A second pallet is placed at z = 14, away from the player. Ctrl+0 at the origin fills a
        // total of 120 bricks, exactly one pallet's 120, so the distant pallet stays empty and the
        // carried brick is kept.
        Run([.. Pallet, "at 0 0 12", "hold mr_pallet", "look 0 0 14", "Mouse0", "at 0 0 0", "+LeftControl Alpha0", "look 2 0.2 2", "E"]);
        Assert.Equal((2, 120, 1u), (Placement.All.Count, Stacks.TotalBricks, Has("mr_brick")));
    }

    [Fact]
    public void NewGameForgetsTheLastWorld()
    {
        Run(["newgame", .. Pallet, "give mr_brick 2", "E"]);
        TreeCut.Add("lot", new Vector3(8, 0, 10), 3);
        // After "newgame" the clearing no longer applies: all 4 trees are back, nothing is placed,
        // and net worth equals cash.
        Run("newgame", "wait 0.1");
        Assert.Equal((0, 0, 4, Money.cashBalance), (Placement.All.Count, Stacks.TotalBricks, Rustles, Money.GetNetWorth()));
        Run([.. Pallet, "give mr_brick 1", "E"]);
        // A fresh brick adds exactly 10,000, so no stacks from the previous game still count.
        Assert.Equal(Money.cashBalance + 10000f, Money.GetNetWorth());
    }

    [Fact]
    public void ClearingHidesTreesWithinItsPadUntilRemoved()
    {
        Run("newgame");
        TreeCut.Add("lot", new Vector3(8, 0, 10), 3);
        // Two of the four trees fall inside the pad: total growth drops from 4 to 2 and two rustle
        // objects remain.
        Assert.Contains("Trees: 2 tree(s) cleared off the lot (2 trunk(s)).", Run("wait 0.1"));
        Assert.Equal((2f, 2), (Growth(), Rustles));
        TreeCut.Remove("lot");
        Run("wait 0.1");
        Assert.Equal((4f, 4), (Growth(), Rustles));
    }

    static float Growth()
    {
        // The texture is RGBAFloat, so each pixel takes 16 bytes (four floats). Bytes 12–15 hold
        // alpha, which is the growth, and summing the four pixels gives 4 when every tree is fully
        // grown.
        var d = Object.FindObjectOfType<InstancingManager>().BackedInstanceObjects[0].PositionData.GetRawTextureData();
        return Enumerable.Range(0, 4).Sum(i => BitConverter.ToSingle([d[i * 16 + 12], d[i * 16 + 13], d[i * 16 + 14], d[i * 16 + 15]]));
    }
}
