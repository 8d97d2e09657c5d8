/*
 * Drives a live dungeon through Game's command strings ("press", "axis", "click", "text",
 * "frames") and reads scene objects and logged output to check item pickup, the menu pages, spell
 * naming, the log window's fading, and inventory drops. Before sending input, the dungeon tests
 * wait with Ready until both the stepper and the player are deciding. Helpers find the Menu object
 * by name and read private fields through Game.Private, so they depend on the scene's object
 * names. The cost and usability test builds InventoryItem values directly and loads no scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 7, 8 and 11: items, the in-game menu and the log window; and the inventory rules under them.
public class ItemsMenuTests
{
    /// <summary>
    /// Every scene test here passes this same seed to Game.Dungeon.
    /// </summary>
    const int Seed = 1; // a small floor: its frames are cheap

    static scriptWizard Wizard(Game game) => game.Player.GetComponent<scriptWizard>();
    /// <summary>
    /// Looked up afresh on each access, so it finds whatever object named Menu is live at that
    /// moment.
    /// </summary>
    static scriptMenu Menu => GameObject.Find("Menu").GetComponent<scriptMenu>();
    /// <summary>
    /// The path is a child path under Menu, such as StatusMenu/Health/Cap; if the child or its Text
    /// is missing, the chained calls end in an exception.
    /// </summary>
    static string MenuText(string path) => GameObject.Find("Menu").transform.Find(path).GetComponent<Text>().text;

    // The items lying on the floor: what each holds and where.
    static List<(ItemType type, int count, (int x, int y) tile)> FloorItems() => Host.AllObjects()
        .Where(go => go.activeInHierarchy && go.GetComponent<scriptItem>())
        .Select(go => (Game.Private<ItemType>(go.GetComponent<scriptItem>(), "type"), Game.Private<int>(go.GetComponent<scriptItem>(), "count"), Game.Tile(go.transform)))
        .ToList();

    // Until the player decides its next turn (moves and the menu buttons are read only then).
    static void Ready(Game game) => game.Until(() => game.Stepper.getStepStage() == StepStage.Deciding
        && game.Player.GetComponent<scriptActiveObject>().getPending() == StepStage.Deciding, 400);

    /// <summary>
    /// The three frames after the press let the menu react before the caller asserts anything.
    /// </summary>
    static void Press(Game game, string button) => game.Run("press " + button, "frames 3");
    /// <summary>
    /// Holds AdvanceMenu at the given direction for a single frame and then releases it to 0, so
    /// the menu sees one step; 1 and -1 turn pages opposite ways.
    /// </summary>
    static void Advance(Game game, int direction) => game.Run("axis AdvanceMenu " + direction, "frames 1", "axis AdvanceMenu 0", "frames 3");
    /// <summary>
    /// Searches all output captured so far, so a message logged by an earlier step also counts.
    /// </summary>
    static bool Logged(Game game, string text) => game.Output.ToString().Contains(text);

    [Fact]
    public void Item_WalkedOntoIsPickedUpLoggedAndListedOnTheInventoryPage()
    {
        using var game = Game.Dungeon(Seed);
        Ready(game);
        scriptWizard wizard = Wizard(game);
        var at = Game.Tile(game.Player.transform);
        // Picks the first of Game.Dirs whose neighbouring tile is blank and walkable, so the
        // player can step onto the item; First throws if no direction qualifies.
        var d = Game.Dirs.First(v => game.Level.getLevelMap(at.x + v.x, at.y + v.y) == ObjectKeyNames.Blank && game.Level.CanMoveTo(at.x + v.x, at.y + v.y));
        // The tile's y goes into the Vector3 z coordinate, with height 0.
        Transform item = new InventoryItem(ItemType.Identifier).ToItem(wizard.itemPrototype, new Vector3(at.x + d.x, 0, at.y + d.y));
        // The step counter is saved so the wait below ends once this move's turn has advanced it
        // by at least one.
        float step = game.Stepper.getStep();
        // A direction with a non-zero x uses the Horizontal axis and any other uses Vertical; for
        // example, (0, -1) sends axis Vertical -1.
        game.Run(d.x != 0 ? "axis Horizontal " + d.x : "axis Vertical " + d.y);
        game.Until(() => game.Stepper.getStep() >= step + 1, 300);
        // Both axes return to zero so the player takes no further step.
        game.Run("axis Horizontal 0", "axis Vertical 0");
        // A destroyed Unity object compares false, so this waits, with a limit of 100, until the
        // pickup has removed the item.
        game.Until(() => !item, 100);
        Assert.Equal((at.x + d.x, at.y + d.y), Game.Tile(game.Player.transform));
        Assert.True(Logged(game, "You have found an Identification Glass."));
        Assert.Contains(wizard.getInventory(), i => i.type == ItemType.Identifier);
        Ready(game);
        Press(game, "Inventory");
        Assert.True(Menu.IsOnPage(MenuPage.Inventory));
        // The inventory entries are found as siblings of the displayed item and compared by their
        // ItemName text.
        Assert.Contains("Identification Glass", Menu.ItemOnDisplay.parent.GetComponentsInChildren<scriptInventoryMenuItem>()
            .Select(i => i.transform.Find("ItemName").GetComponent<Text>().text));
    }

    [Fact]
    public void Menu_OpensOnTheStatusPageTurnsPagesAndCloses()
    {
        using var game = Game.Dungeon(Seed);
        Ready(game);
        scriptWizard wizard = Wizard(game);
        // Known values make the Status page predictable: health 7, energy 40, and AddXP(3), which
        // shows as XP 3/5 and also as Ether 3.
        wizard.setHealth(7);
        wizard.setEnergy(40);
        game.Player.GetComponent<scriptPlayer>().AddXP(3);
        Press(game, "Menu");
        Assert.Equal(GameState.InMenu, game.Stepper.getGameState());
        Assert.True(Menu.IsOnPage(MenuPage.Status));
        // Each expected string pairs with the Text under StatusMenu at the same index; for
        // example, Health/Cap reads "Health: 7/" followed by maxHealth.
        Assert.Equal(new[] { "Player - Level 1", "Health: 7/" + wizard.maxHealth, "Energy: 40/" + wizard.maxEnergy, "XP: 3/5", "Ether: 3" },
            new[] { "PlayerName", "Health/Cap", "Energy/Cap", "XP/Cap", "Ether" }.Select(p => MenuText("StatusMenu/" + p)));
        // One step forward goes from Status to Inventory; the two steps back below go from
        // Inventory to SpellLibrary.
        Advance(game, 1);
        Assert.True(Menu.IsOnPage(MenuPage.Inventory));
        Advance(game, -1);
        Advance(game, -1);
        Assert.True(Menu.IsOnPage(MenuPage.SpellLibrary));
        // The SpellList button switches the library to SpellSelect while the game stays InMenu.
        Press(game, "SpellList");
        Assert.True(Menu.IsOnPage(MenuPage.SpellSelect));
        Assert.Equal(GameState.InMenu, game.Stepper.getGameState());
        // Pressing Menu again closes the menu and play resumes.
        Press(game, "Menu");
        Assert.Equal(GameState.Playing, game.Stepper.getGameState());
    }

    [Fact]
    public void NamingASpellComponent_PopupThenPromptAndTheLibraryShowsTheName()
    {
        using var game = Game.Dungeon(Seed);
        Ready(game);
        // The first memorized spell's key is both its unnamed label in the list and the key into
        // Spell.identified.
        Spell spell = Wizard(game).getMemorizedSpells()[0];
        string ancient = spell.getKey();
        Press(game, "SpellList");
        // The quoted path names this spell's entry under Spells, and Identify is what the click
        // invokes on it.
        game.Run("click \"Spells/" + ancient + "\" Identify", "frames 3");
        Assert.True(Menu.anyPopups());
        Assert.True(Logged(game, "popup: What would you like to identify? [Name] [Effect] [Strength] [Delivery] [Duration] [Attributes]"));
        Press(game, "Menu"); // a popup is open: the game takes no input
        Assert.Equal(GameState.InMenu, game.Stepper.getGameState());
        game.Run("click Name GetClicked", "frames 3");
        Assert.True(Logged(game, "prompt: What is the name of this spell? [OK]"));
        // Types the name into PromptInput and confirms it, which closes the last popup.
        game.Run("text PromptInput Pebble Shot", "click OK GetClicked", "frames 3");
        Assert.False(Menu.anyPopups());
        // The name is stored both in the shared Spell.identified table under the key and on the
        // spell itself.
        Assert.Equal(("Pebble Shot", "Pebble Shot"), (Spell.identified[ancient][SpellComponent.Name], spell.getName()));
        // The library entry is still found by its LibraryName text, which shows the key; Single
        // throws if zero or several entries match.
        Transform entry = Menu.LibrarySpellOnDisplay.parent.GetComponentsInChildren<scriptLibraryMenuItem>()
            .Select(i => i.transform).Single(t => t.Find("LibraryName").GetComponent<Text>().text == ancient);
        Assert.Equal("Pebble Shot", entry.Find("LibraryCustomName").GetComponent<Text>().text);
        Assert.Equal("Pebble Shot", MenuText("SpellLibraryMenu/LibraryDetails/Buffer/Name/Text"));
        // The description holds the name as its own line, ending in a newline.
        Assert.Contains("Name: Pebble Shot\n", MenuText("SpellLibraryMenu/LibraryDetails/Buffer/Description/Text"));
        Press(game, "Menu");
        Assert.Equal(GameState.Playing, game.Stepper.getGameState());
    }

    [Fact]
    public void LogWindow_KeepsTheLast41LinesInOrderThatFadeUntilRevived()
    {
        using var game = Game.Dungeon(Seed);
        scriptLogWindow log = GameObject.Find("LogWindow").GetComponent<scriptLogWindow>();
        Transform content = log.textSample.parent;
        for (int i = 1; i <= 42; i++) game.Stepper.AddLog("line " + i);
        game.Run("frames 1");
        // Inactive children under the same parent are left out of the count.
        List<Text> lines = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i))
            .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>()).ToList();
        // Range(2, 41) yields 2 up to 42 in order.
        Assert.Equal(Enumerable.Range(2, 41).Select(i => "line " + i), lines.Select(t => t.text));
        scriptFadeLog fade = lines[0].GetComponent<scriptFadeLog>();
        Image window = log.GetComponent<Image>();
        // Converts seconds into fixed-update frames; for example, a 3 s delay at 0.02 s per frame
        // is 150 frames.
        int frames(float seconds) => Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
        // Two frames short of the delay, every line should still be fully opaque.
        game.Run("frames " + (frames(fade.fadeOutDelay) - 2));
        Assert.All(lines, t => Assert.Equal(1f, t.color.a));
        // Half the fade time later alpha is mid-way, accepted anywhere from 0.3 to 0.7 to absorb
        // frame rounding.
        game.Run("frames " + frames(fade.fadeOutTime / 2));
        Assert.All(lines, t => Assert.InRange(t.color.a, 0.3f, 0.7f));
        // A full fade time more leaves every line and the window background at alpha 0.
        game.Run("frames " + frames(fade.fadeOutTime));
        Assert.All(lines, t => Assert.Equal(0f, t.color.a));
        Assert.Equal(0f, window.color.a);
        // a new line shows at once and drops the oldest; scrolling revives the window and every line
        game.Stepper.AddLog("line 43");
        game.Run("frames 2");
        Text last = content.GetChild(content.childCount - 1).GetComponent<Text>();
        Assert.Equal(("line 43", 1f), (last.text, last.color.a));
        Assert.False(lines[0]);
        // One frame of scroll input revives the window, restoring its alpha to the private
        // originalAlpha.
        game.Run("axis ScrollLogWindow 1", "frames 1", "axis ScrollLogWindow 0", "frames 1");
        // Skip(1) leaves out the destroyed first line.
        Assert.All(lines.Skip(1), t => Assert.Equal(1f, t.color.a));
        Assert.Equal(Game.Private<float>(log, "originalAlpha"), window.color.a);
    }

    [Fact]
    public void InventoryItem_CostsWhatEachTypeAllowsAndTheConsumablesSpells()
    {
        // Under the scroll formula below, 1 charge costs 100 * 0.5 = 50, and 10 charges cost 100 *
        // (0.5 + 2.303 / 2), which is about 165.
        Spell scroll = Spell.New(20f);
        // Cost is not simply a per-item price times the count: 3 health potions cost 50, one
        // portal stone 200, and 20 monies 1.
        Assert.Equal((50, 200, 1), (new InventoryItem(ItemType.HealthPotion, 3).getCost(), new InventoryItem(ItemType.PortalStone).getCost(),
            new InventoryItem(ItemType.Monies, 20).getCost()));
        // a scroll: 100 * (0.5 + ln(charges) / 2)
        Assert.Equal((50, 165), (new InventoryItem(scroll, 1).getCost(), new InventoryItem(scroll, 10).getCost()));
        // Only these four types can be used and only the Spell type can be equipped, checked for
        // every ItemType value.
        var usable = new[] { ItemType.Identifier, ItemType.PortalStone, ItemType.EnergyPotion, ItemType.HealthPotion };
        foreach (ItemType type in Enum.GetValues(typeof(ItemType)))
        {
            // A Spell item needs a spell, so it is built from the scroll; every other type uses
            // the one-argument constructor.
            InventoryItem item = type == ItemType.Spell ? new InventoryItem(scroll, 1) : new InventoryItem(type);
            // The type sits in both tuples so that a failure names the type that broke.
            Assert.Equal((type, usable.Contains(type), type == ItemType.Spell), (type, item.CanBeUsed(), item.CanBeEquipped()));
        }
        // Each consumable carries a spell whose name and effect class are fixed per type.
        var spells = new Dictionary<ItemType, (string, Type)>
        {
            [ItemType.HealthPotion] = ("Health Potion", typeof(SpellHeal)), [ItemType.EnergyPotion] = ("Energy Potion", typeof(SpellRestoreEnergy)),
            [ItemType.Identifier] = ("Identifier", typeof(SpellIdentify)), [ItemType.PortalStone] = ("Portal Stone", typeof(SpellReturn)),
        };
        foreach (var pair in spells)
            Assert.Equal(pair.Value, (new InventoryItem(pair.Key).spell.getName(), new InventoryItem(pair.Key).spell.getEffect()));
    }

    [Fact]
    public void Scroll_MemorizedForEnoughEtherEquippedAndCastUntilItsChargesRunOut()
    {
        using var game = Game.Dungeon(Seed);
        Ready(game);
        scriptWizard wizard = Wizard(game);
        List<InventoryItem> inventory = wizard.getInventory();
        // Emptying the inventory means the later order check sees only the items added here.
        inventory.Clear();
        // The heal effect's index in SpellTypes, used to build two spells with the same effect.
        int heal = Array.FindIndex(Spell.SpellTypes(), e => e is SpellHeal);
        // Same effect and target, but 1 against 9 as the second argument gives the two spells
        // different names.
        Spell tome = Spell.New(heal, 1, SpellTarget.Self), scroll = Spell.New(heal, 9, SpellTarget.Self);
        Assert.NotEqual(tome.getName(), scroll.getName());
        // The tome is added first; memorizing takes it out, leaving the potions and the 2-charge
        // scroll in that order.
        wizard.AddSpell(tome, 1, false);
        wizard.AddItem(ItemType.HealthPotion, 1, false);
        wizard.AddItem(ItemType.EnergyPotion, 1, false);
        wizard.AddSpell(scroll, 2, false);

        Press(game, "SpellList");
        game.Run("click \"Spells/" + tome.getName() + "\" Memorize");
        // With 0 ether the memorize is refused and the needed cost is logged.
        Assert.True(Logged(game, "You do not have enough Ether to learn that spell.\nNeeded: " + tome.getEtherCost() + ", Have: 0"));
        // Sets the private static ether to the cost plus 4, so 4 remain after paying.
        typeof(scriptPlayer).GetField("ether", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, tome.getEtherCost() + 4);
        game.Run("frames 3", "click \"Spells/" + tome.getName() + "\" Memorize");
        Assert.Equal(4, scriptPlayer.GetEther());
        Assert.Same(tome, wizard.getMemorizedSpells().Last());
        Assert.Equal(new[] { ItemType.HealthPotion, ItemType.EnergyPotion, ItemType.Spell }, inventory.Select(i => i.type));

        // a health potion heals for no energy; what is equipped stays equipped when a potion before it in the inventory runs out
        game.Run("frames 3", "click \"Spells/" + tome.getName() + "\" Equip", "frames 3");
        Advance(game, -1); // to the inventory page
        // Health 3 leaves room for the +5 heal, which is capped at maxHealth; with a maxHealth of
        // 20, health would go from 3 to 8.
        wizard.setHealth(3);
        int energyBefore = wizard.getEnergy();
        game.Run("click \"Items/Health Potion\" Use");
        Ready(game);
        Assert.True(Logged(game, "You use Health Potion."));
        Assert.Equal((Math.Min(3 + 5, wizard.maxHealth), energyBefore), (wizard.getHealth(), wizard.getEnergy()));
        Assert.Same(tome, wizard.getSelectedSpell());
        Press(game, "Inventory");
        game.Run("click \"Items/" + scroll.getName() + "\" Equip");
        Assert.True(Logged(game, "You have equipped " + scroll.getName() + "."));
        // Energy recorded here shows later that casting the scroll costs none.
        int energy = wizard.getEnergy();
        game.Run("frames 3", "click \"Items/Well Done Steak\" Use");
        // Each cast uses one charge: the count is 2 before cast 1 and 1 before cast 2.
        for (int cast = 1; cast <= 2; cast++)
        {
            Ready(game);
            Assert.Same(scroll, wizard.getSelectedSpell());
            Assert.Equal(3 - cast, inventory.Single().count);
            Press(game, "CastSpell");
            // Waits until the cast message has appeared that many times in the output;
            // Regex.Escape keeps characters in the name literal.
            game.Until(() => Regex.Matches(game.Output.ToString(), Regex.Escape("You cast " + scroll.getName())).Count == cast, 300);
        }
        // After its last charge the scroll is exhausted and leaves the inventory.
        game.Until(() => Logged(game, scroll.getName() + " has been exhausted!"), 100);
        Assert.Empty(inventory);
        // Selection falls back to memorized spell index 0, and energy still matches the value
        // recorded before casting.
        Assert.Equal((0, true, energy), (wizard.getSelectedSpellIndex(), wizard.getSelectedSpellInMemory(), wizard.getEnergy()));
    }

    [Fact]
    public void DroppedItems_LieOnTheirOwnTilesAndAreNotPickedUpAgainWhereTheyFall()
    {
        using var game = Game.Dungeon(Seed);
        Ready(game);
        scriptWizard wizard = Wizard(game);
        var at = Game.Tile(game.Player.transform);
        // Items already lying about are kept so that Except can isolate the dropped ones; the
        // tuples compare by value.
        var lying = FloorItems();
        wizard.AddItem(ItemType.KoboldGrease, 1, false);
        wizard.AddItem(ItemType.SplintMail, 1, false);
        Press(game, "Inventory");
        // Both drops happen during one menu visit, the second after three frames.
        game.Run("click \"Items/Kobold Grease\" Drop", "frames 3", "click \"Items/Splint Mail\" Drop");
        Press(game, "Inventory");
        game.Run("frames 20");
        var grease = FloorItems().Except(lying).Single(i => i.type == ItemType.KoboldGrease);
        var mail = FloorItems().Except(lying).Single(i => i.type == ItemType.SplintMail);
        // The first drop lands on the player's tile; the second goes to a different tile that is
        // not a wall.
        Assert.Equal(at, grease.tile);
        Assert.NotEqual(at, mail.tile);
        Assert.NotEqual(ObjectKeyNames.Wall, game.Level.getLevelMap(mail.tile.x, mail.tile.y));
        Assert.DoesNotContain(wizard.getInventory(), i => i.type == ItemType.KoboldGrease || i.type == ItemType.SplintMail);
        // a destructable that breaks drops what it holds, each item on a tile of its own
        scriptInventory crate = GameObject.FindGameObjectsWithTag("Destructable").First().GetComponent<scriptInventory>();
        // Contents are sorted by type so that the comparison ignores order.
        var held = crate.getInventory().Select(i => (i.type, i.count)).OrderBy(i => i.type).ToList();
        var before = FloorItems();
        // Health is lowered by the full maxHealth to break it.
        crate.AdjustHealth(-crate.maxHealth);
        game.Run("frames 2");
        var dropped = FloorItems().Except(before).ToList();
        Assert.True(Logged(game, "Destructable has been slain."));
        Assert.Empty(crate.getInventory());
        Assert.NotEmpty(dropped);
        Assert.Equal(held, dropped.Select(i => (i.type, i.count)).OrderBy(i => i.type));
        // No two dropped items share a tile: the count of distinct tiles equals the item count.
        Assert.Equal(dropped.Count, dropped.Select(i => i.tile).Distinct().Count());
    }
}
