/*
 * Checks the start screen's reset of a run, a Portal Stone trip to Town, the Town shop's selling,
 * buying and training, the upgrade bit set and its prerequisites, the Town reset, and the Town
 * menu's page animation. scriptPlayer keeps the run's state in static fields, so most tests first
 * call UnloadPlayer and then seed ether, health, floorNumber and other private statics by
 * reflection before a scene loads. Town builds a Town scene from given monies, ether and upgrades
 * and waits 15 frames so the lists and trackers fill. Assertions read entry labels, tracker texts
 * and popups logged to the game output.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1 (start screen) and 10 (Town), then the scriptPlayer rules they rest on.
public class StartTownTests
{
    /// <summary>
    /// GetField returns null for a misspelt name, so a typo here ends in an exception rather than a
    /// silent default.
    /// </summary>
    static object Static(Type type, string name) =>
        type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    static void SetStatic(Type type, string name, object value) =>
        type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

    static scriptTownMenu TownMenu => GameObject.Find("TownMenu").GetComponent<scriptTownMenu>();

    /// <summary>
    /// Reads the text of a named tracker, such as Monies or Ether.
    /// </summary>
    static string Tracker(string name) => GameObject.Find(name).GetComponent<Text>().text;

    // The labels of the active entries of a Town list ("Sell", "Buy", "Upgrades").
    static string[] Entries(string list) => GameObject.Find(list).GetComponentsInChildren<scriptMenuItem>()
        .Where(e => !e.IsSample()).Select(e => e.transform.GetChild(0).GetComponent<Text>().text).ToArray();

    [Fact]
    public void StartScreenResetsTheRunAndStartGameLoadsFloorOne()
    {
        // A run in progress: deeper floor, monies, ether, an upgrade, named spells, a language in use.
        scriptPlayer.UnloadPlayer();
        // Each of these values is set so that the start screen's reset of it can be seen.
        scriptPlayer.AddMonies(40);
        scriptPlayer.AddUpgrade(Upgrades.EnergyUp1);
        SetStatic(typeof(scriptPlayer), "ether", 30);
        SetStatic(typeof(scriptLevelCreate), "floorNumber", 3);
        // A non-null table, so the start screen's reset to null is visible.
        Spell.identified = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<SpellComponent, string>>();
        SetStatic(typeof(SpellLanguage), "initialized", true);

        using (var game = new Game("StartScreen", 5))
        {
            // One frame on the start screen is enough to clear all of this state.
            game.Run("frames 1");
            Assert.Null(Spell.identified);
            Assert.False((bool)Static(typeof(SpellLanguage), "initialized"));
            Assert.Equal(0, scriptPlayer.GetMonies());
            Assert.Equal(0, scriptPlayer.GetEther());
            Assert.False(scriptPlayer.HasUpgrade(Upgrades.EnergyUp1));
            // Exactly one of the titles is active.
            Assert.Single(GameObject.Find("StartScreen").GetComponent<scriptStartScreen>().titles, t => t.activeSelf);

            // Starting loads the Generator scene, and the wait allows up to 5000 for generation to
            // reach Playing.
            game.Run("click StartButton StartGame", "frames 1");
            Assert.Contains("scene Generator", game.Output.ToString());
            game.Until(() => game.Stepper.getGameState() == GameState.Playing, 5000);
            // Floor 1 even though floorNumber was set to 3 before the start screen.
            Assert.Equal(1, scriptLevelCreate.getFloorNumber());
            Assert.Contains("Now entering floor 1!", game.Output.ToString());
        }
    }

    [Fact]
    public void PortalStoneToTownWhereTheShopSellsBuysAndTrainsThenBackToFloorOne()
    {
        using (var game = Game.Dungeon(2))
        {
            // The player comes with ether from kills, monies, a spell scroll and found treasure.
            scriptPlayer staticVars = game.Player.GetComponent<scriptPlayer>();
            // AddXP(60) also yields 60 ether, which the Ether tracker shows in Town.
            staticVars.AddXP(60);
            scriptPlayer.AddMonies(100);
            scriptWizard wizard = game.Player.GetComponent<scriptWizard>();
            wizard.AddItem(ItemType.DragonsTooth, 1, false);
            wizard.AddItem(ItemType.KoboldGrease, 1, false);
            wizard.AddItem(ItemType.SplintMail, 1, false);
            wizard.AddItem(ItemType.PortalStone, 1, false);
            // Thirty frames let the floor settle before the Portal Stone is used from the
            // inventory.
            game.Run("frames 30", "press Inventory", "frames 5", "click \"Portal Stone\" Use");
            // Polls one frame at a time, at most 200 times, until Town has loaded.
            for (int i = 0; i < 200 && Application.loadedLevelName != "Town"; i++) game.Run("frames 1");
            game.Run("frames 20");
            // Carriage returns are removed so that the two logged lines match regardless of line
            // ending.
            Assert.Contains("You are returning to town.\nscene Town", game.Output.ToString().Replace("\r", ""));

            // Inventory, monies and ether kept; the shop lists the inventory for sale.
            Assert.Equal(100 + "₭", Tracker("Monies"));
            Assert.Equal("60", Tracker("Ether"));
            string[] sell = Entries("Sell");
            // Four entries, of which the last three are the treasures in the order they were
            // added.
            Assert.Equal(4, sell.Length);
            Assert.Equal(new[] { "Dragon's Tooth", "Kobold Grease", "Splint Mail" }, sell.Skip(1));

            // One sale asks first; Yes adds its cost.
            game.Run("click \"Sell/Dragon's Tooth\" Sell", "frames 1");
            // Dragon's Tooth sells for 100, taking monies from 100 to 200.
            Assert.Contains("popup: Would you like to sell this item for 100 Kip? [Yes] [No]", game.Output.ToString());
            game.Run("click Yes GetClicked", "frames 20");
            Assert.Equal(200, scriptPlayer.GetMonies());
            Assert.Equal(200 + "₭", Tracker("Monies"));

            // Several multi-selected: one popup for their sum.
            game.Run("click \"Sell/Kobold Grease\" Select", "click \"Sell/Splint Mail\" Select", "click \"Sell/Splint Mail\" Sell", "frames 1");
            // Select marks entries, and Sell on a marked one offers all marked items in one popup:
            // grease plus mail for 100, making 300.
            Assert.Contains("popup: Would you like to sell these 2 items for 100 Kip? [Yes] [No]", game.Output.ToString());
            game.Run("click Yes GetClicked", "frames 20");
            Assert.Equal(300, scriptPlayer.GetMonies());
            // One entry remains after three of the four are sold.
            Assert.Single(Entries("Sell"));

            // Buying costs five times the cost: a Portal Stone (1000) is refused, a Health Potion (250) is bought.
            game.Run("click \"Portal Stone x3\" Buy", "frames 5");
            Assert.DoesNotContain("popup: Would you like to buy a Portal Stone", game.Output.ToString());
            Assert.False(game.Commands.Find("Portal Stone x3").GetComponent<Selectable>().interactable);
            // A Health Potion is 5 * 50 = 250, leaving 300 - 250 = 50; the bought potion shows for
            // sale and the stock drops from x5 to x4.
            game.Run("click \"Buy/Health Potion x5\" Buy", "frames 1", "click Yes GetClicked", "frames 20");
            Assert.Contains("popup: Would you like to buy a Health Potion for 250 Kip? [Yes] [No]", game.Output.ToString());
            Assert.Equal(50, scriptPlayer.GetMonies());
            Assert.Contains("Health Potion", Entries("Sell"));
            Assert.Contains("Health Potion x4", Entries("Buy"));

            // Training: Health Up for 50 ether, then owned and its follower offered.
            Assert.Equal(new[] { "Health Up", "Energy Up" }, Entries("Upgrades"));
            // One page forward reaches training, and Health Up for 50 ether takes 60 down to 10.
            game.Run("axis AdvanceMenu 1", "frames 1", "axis AdvanceMenu 0", "frames 10", "click \"Health Up\" Buy", "frames 1", "click Yes GetClicked", "frames 20");
            Assert.True(scriptPlayer.HasUpgrade(Upgrades.HealthUp1));
            Assert.Equal(10, scriptPlayer.GetEther());
            Assert.Equal("10", Tracker("Ether"));
            // Health Up 2 is offered once Health Up 1 is owned.
            Assert.Contains("Health Up 2", Entries("Upgrades"));

            // Two more page turns reach the page holding HeadToTheDungeon.
            for (int page = 1; page <= 2; page++) game.Run("axis AdvanceMenu 1", "frames 1", "axis AdvanceMenu 0", "frames 10");
            // After 90 frames the game is still in Town; 20 more and Generator has loaded, at
            // floor 1.
            game.Run("click HeadToTheDungeon HeadToTheDungeon", "frames 90");
            Assert.Equal("Town", Application.loadedLevelName);
            game.Run("frames 20");
            Assert.Equal("Generator", Application.loadedLevelName);
            Assert.Equal(1, scriptLevelCreate.getFloorNumber());
        }
    }

    // A Town visit with the run's state as the dungeon left it.
    static Game Town(int monies, int ether, params Upgrades[] owned)
    {
        scriptPlayer.UnloadPlayer();
        scriptPlayer.AddMonies(monies);
        SetStatic(typeof(scriptPlayer), "ether", ether);
        foreach (Upgrades u in owned) scriptPlayer.AddUpgrade(u);
        // Fifteen frames let the trackers and lists fill before the caller asserts.
        var game = new Game("Town");
        game.Run("frames 15");
        return game;
    }

    [Fact]
    public void UpgradeBitsAndPrerequisitesDecideWhatTrainingOffers()
    {
        scriptPlayer.UnloadPlayer();
        // Bits above 31 need the long: FindMore (45) must not read as Melee3 (13).
        scriptPlayer.AddUpgrade(Upgrades.FindMore);
        // Owning FindMore sets only its own bit, so neither Melee3 nor HealthUp1 reads as owned.
        Assert.True(scriptPlayer.HasUpgrade(Upgrades.FindMore));
        Assert.False(scriptPlayer.HasUpgrade(Upgrades.Melee3));
        Assert.False(scriptPlayer.HasUpgrade(Upgrades.HealthUp1));
        // An empty list of requirements counts as met.
        Assert.True(scriptPlayer.HasUpgrades(new Upgrades[0]));
        scriptPlayer.AddUpgrade(Upgrades.HealthUp3);
        // HasUpgrades needs every listed upgrade, so it is false while ReducePhysical1 is missing.
        Assert.False(scriptPlayer.HasUpgrades(new[] { Upgrades.HealthUp3, Upgrades.ReducePhysical1 }));
        scriptPlayer.AddUpgrade(Upgrades.ReducePhysical1);
        Assert.True(scriptPlayer.HasUpgrades(new[] { Upgrades.HealthUp3, Upgrades.ReducePhysical1 }));
        // Spending 10 with 0 ether leaves 0.
        scriptPlayer.SpendEther(10);
        Assert.Equal(0, scriptPlayer.GetEther());

        // Owned ones show as bought; the next of a line is offered; disabled ones (Throwing Items, Melee Attack) never;
        // one dearer than the ether cannot be picked.
        using (var game = Town(0, 300, Upgrades.HealthUp1, Upgrades.HealthUp2))
        {
            // With HealthUp1 and HealthUp2 owned, Health Up 3 comes next and the first Energy Up
            // is also offered.
            Assert.Equal(new[] { "Health Up", "Health Up 2", "Health Up 3", "Energy Up" }, Entries("Upgrades"));
            scriptUpgradeMenuItem[] items = GameObject.Find("Upgrades").GetComponentsInChildren<scriptUpgradeMenuItem>().Where(e => !e.IsSample()).ToArray();
            // The two owned entries are not purchasable; the two offered ones are.
            Assert.Equal(new[] { false, false, true, true }, items.Select(e => e.purchasable));
            // Being purchasable alone does not make Health Up 3 clickable, while Energy Up stays
            // interactable.
            Assert.False(items[2].GetComponent<Selectable>().interactable);
            Assert.True(items[3].GetComponent<Selectable>().interactable);
            // Clicking the non-interactable entry opens no popup and buys nothing.
            game.Run("click \"Health Up 3\" Buy", "frames 5");
            Assert.DoesNotContain("popup", game.Output.ToString());
            Assert.False(scriptPlayer.HasUpgrade(Upgrades.HealthUp3));
        }
    }

    [Fact]
    public void ABoughtSpellLeavesTheShopForTheSeenSpellsAndTheLastOfAStockLeavesToo()
    {
        using (var game = Town(2000, 0))
        {
            scriptTownMenu town = TownMenu;
            // The first item for sale is a spell, read through its spell field below.
            InventoryItem spell = town.ItemsToBuy[0];
            // Five times the cost, as for the other purchases here.
            int price = 5 * spell.getCost();
            game.Run("click \"Buy/" + spell.getName() + "\" Buy", "frames 1", "click Yes GetClicked", "frames 20");
            Assert.Contains("popup: Would you like to buy " + spell.getName() + " for " + price + " Kip?", game.Output.ToString());
            // The bought spell leaves the stock, its key joins seenSpells, and the same object
            // becomes the Town player's only item.
            Assert.DoesNotContain(spell, town.ItemsToBuy);
            Assert.Contains(spell.spell.getKey(), scriptPlayer.seenSpells);
            Assert.Same(spell, town.GetComponent<scriptPlayer>().GetInventory().Single());
            Assert.Equal(2000 - price, scriptPlayer.GetMonies());

            InventoryItem stone = town.ItemsToBuy.Single(i => i.type == ItemType.PortalStone);
            // Stock cut to 1 and the list rebuilt with UpdateItems, so buying it empties the
            // stock.
            stone.count = 1;
            town.UpdateItems();
            game.Run("click \"Buy/Portal Stone\" Buy", "frames 1", "click Yes GetClicked", "frames 20");
            // The empty stock is removed both from ItemsToBuy and from the shown Buy list.
            Assert.DoesNotContain(stone, town.ItemsToBuy);
            Assert.DoesNotContain("Portal Stone", Entries("Buy"));
            Assert.Equal(ItemType.PortalStone, town.GetComponent<scriptPlayer>().GetInventory().Last().type);
        }
    }

    [Fact]
    public void TownResetKeepsMoniesEtherUpgradesAndItemsAndRestoresTheRest()
    {
        scriptPlayer.UnloadPlayer();
        scriptPlayer.AddMonies(70);
        SetStatic(typeof(scriptPlayer), "ether", 45);
        scriptPlayer.AddUpgrade(Upgrades.EnergyUp1);
        // Health, energy, XP, level, inventory and floor as a dungeon run could leave them.
        SetStatic(typeof(scriptPlayer), "health", 3);
        SetStatic(typeof(scriptPlayer), "energy", 12);
        SetStatic(typeof(scriptPlayer), "xp", 40);
        SetStatic(typeof(scriptPlayer), "level", 3);
        SetStatic(typeof(scriptPlayer), "inventory", new System.Collections.Generic.List<InventoryItem> { new InventoryItem(ItemType.HealthPotion, 2) });
        SetStatic(typeof(scriptLevelCreate), "floorNumber", 4);
        using (var game = new Game("Town"))
        {
            game.Run("frames 15");
            Assert.Equal("70₭", Tracker("Monies"));
            Assert.Equal("45", Tracker("Ether"));
            Assert.True(scriptPlayer.HasUpgrade(Upgrades.EnergyUp1));
            Assert.Equal(new[] { "Health Potion x2" }, Entries("Sell"));
            scriptPlayer player = TownMenu.GetComponent<scriptPlayer>();
            // Health and energy read -1, level returns to 1 with no XP toward the next, and the
            // floor goes back to 0.
            Assert.Equal(-1, player.GetHealth());
            Assert.Equal(-1, player.GetEnergy());
            Assert.Equal(1, player.GetLevel());
            Assert.Equal(0, player.XPSinceLastLevel());
            Assert.Equal(0, scriptLevelCreate.getFloorNumber());
        }
    }

    [Fact]
    public void AdvanceMenuTurnsTownPagesThroughTheirSecondViews()
    {
        using (var game = Town(0, 0))
        {
            Animator animator = TownMenu.GetComponent<Animator>();
            // Describes the animator state as the page number plus the sell and bought flags, for
            // example "1 bought".
            string Where() => animator.GetInteger("page") + (animator.GetBool("ShopSell") ? " sell" : "") + (animator.GetBool("TrainingBought") ? " bought" : "");
            var seen = new System.Collections.Generic.List<string>();
            // Each step holds the axis for three frames and records the state, then releases it
            // for one frame.
            foreach (int step in new[] { 1, 1, 1, 1, -1, -1, -1, -1, 1 })
            {
                game.Run("axis AdvanceMenu " + step, "frames 3");
                seen.Add(Where());
                game.Run("axis AdvanceMenu 0", "frames 1");
            }
            // Forward from page 0 goes to 1, then its bought view, then 2 bought, where it stays;
            // backward walks 1 bought, 1, 0 and 0 sell; forward from 0 sell returns to 0.
            Assert.Equal(new[] { "1", "1 bought", "2 bought", "2 bought", "1 bought", "1", "0", "0 sell", "0" }, seen);
        }
    }
}
