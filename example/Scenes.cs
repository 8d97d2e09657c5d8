// The scenes the game loads by name (StartScreen, Generator, Town) and their prefabs, built from the game's own classes
// as Unity's scene files hold them: only the objects, child names, components and inspector values the scripts read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the three scenes in code. Register maps each scene name to a builder, and Build runs the
/// builder and then fills every component it created through Fill. Generator must set the static
/// prefab fields item, cone, touch and line before calling Player and Enemy, because Character
/// reads them.
/// </summary>
public static class Scenes
{
    // Every component a builder adds, so that its serialized fields can be filled as Unity's serializer does.
    static readonly List<Component> parts = new List<Component>();

    /// <summary>
    /// Must run before any scene loads: the layer names are copied into LayerMask.layers starting
    /// at index 8, so later NameToLayer calls for these names find them. The builders run only when
    /// Host loads the scene.
    /// </summary>
    public static void Register()
    {
        // The project's layers, from 8 on (Unity keeps them in the project's Tags and Layers settings).
        new[] { "Floor", "Wall", "Player", "Enemies", "Item", "LoadingScreen" }.CopyTo(LayerMask.layers, 8);
        Host.Scenes["StartScreen"] = () => Build(StartScreen);
        Host.Scenes["Generator"] = () => Build(Generator);
        Host.Scenes["Town"] = () => Build(Town);
    }

    /// <summary>
    /// parts is cleared first so leftovers from an earlier build that threw are not filled. Fill
    /// runs only after the builder has finished, so values the builder set are kept and only fields
    /// still null get defaults.
    /// </summary>
    static void Build(Action builder)
    {
        parts.Clear();
        builder();
        foreach (Component c in parts) Fill(c, 0);
        parts.Clear();
    }

    static void StartScreen()
    {
        GameObject screen = UI("StartScreen", UI("Canvas", null).transform, typeof(scriptStartScreen));
        // The three titles are separate labels with the same text. The array holds their
        // GameObjects, not the Text components.
        screen.GetComponent<scriptStartScreen>().titles = new[] { "Title1", "Title2", "Title3" }
            .Select(name => Label(name, screen.transform, "The Fires of Hell").gameObject).ToArray();
        // The button's first Text child carries "Start Game", so Commands can find it by that
        // label as well as by "StartButton".
        Label("Text", UI("StartButton", screen.transform, typeof(Button)).transform, "Start Game");
        Obj("EventSystem", null, typeof(EventSystem));
    }

    /// <summary>
    /// Prefabs come first, then the characters that point at them, then the level pieces, the UI
    /// and camera, and finally the Stepper. The Stepper is wired last because it references almost
    /// all of them.
    /// </summary>
    static void Generator()
    {
        // Prefabs.
        Transform[] effects = SpellEffects();
        // The static field is set before Prefab is called on it, and it keeps referring to the
        // object built here, not to the transform Prefab returns.
        item = Obj("Item", null, typeof(BoxCollider), typeof(scriptItem)).transform;
        Tagged(item.gameObject, "Item", "Item");
        Trigger(item.gameObject, 0.8f);
        Obj("Graficks", item, typeof(SpriteRenderer));
        Prefab(item.gameObject);
        cone = Prefab(Obj("ConeCollider", null, typeof(scriptConeCollider)));
        cone.GetComponent<scriptConeCollider>().spellEffects = effects;
        // A half-tile trigger placed one unit ahead along z.
        touch = Prefab(Trigger(Obj("TouchCollider", null, typeof(BoxCollider), typeof(scriptTouchCollider)), 0.5f));
        touch.position = new Vector3(0, 0, 1);
        line = Prefab(Trigger(Obj("LineCollider", null, typeof(BoxCollider), typeof(scriptLineCollider)), 0.5f));
        line.GetComponent<scriptLineCollider>().spellEffects = effects;

        Transform player = Player();
        // Each stage pairs a health fraction with mindsets, highest fraction first. For example,
        // the kobold has one offensive stage at 1 and adds RunAway at 0.3.
        Transform kobold = Enemy("Kobold", "kobold", 5, 3, e => e.meleeStrength = 2,
            Stage(1f, AIMindset.Offensive), Stage(0.3f, AIMindset.Offensive, AIMindset.RunAway));
        // The brain callback runs last in Enemy, so it can override anything Enemy set. The
        // apprentice gets a starter spell this way.
        Transform apprentice = Enemy("Apprentice", "apprentice", 8, 5, e => { e.hasStarterSpell = true; e.spellNumber = 1; },
            Stage(1f, AIMindset.Offensive), Stage(0.5f, AIMindset.Defensive, AIMindset.Offensive), Stage(0.2f, AIMindset.RunAway, AIMindset.Defensive));
        Transform skeleton = Enemy("Skeleton", "skeleton", 12, 8, e => e.meleeStrength = 3,
            Stage(1f, AIMindset.Offensive));

        // Walls are found through the level map (the targeting colliders' "non-collider targets"), so they carry no collider.
        GameObject wall = Obj("Wall", null, typeof(scriptActiveObject), typeof(scriptWall),
            typeof(scriptDontLog), typeof(scriptFoundObject));
        Tagged(wall, "Wall", "Wall");
        // Walls are stationary, so they carry scriptActiveObject without being movers.
        wall.GetComponent<scriptActiveObject>().stationary = true;
        wall.GetComponent<scriptWall>().textureList = new[] { new Texture2D("wall") };
        wall.GetComponent<scriptWall>().rubbleTextureList = new[] { new Texture2D("rubble") };
        Obj("Cube", wall.transform, typeof(MeshRenderer));
        // The rubble child starts inactive next to the active Cube.
        Obj("Rubble", wall.transform, typeof(MeshRenderer)).SetActive(false);
        Obj("mmQuad", wall.transform, typeof(MeshRenderer));

        // A destructable with 3 health that holds 20 Monies and one HealthPotion, and uses the
        // item prefab to drop them.
        GameObject crate = Obj("Destructable", null, typeof(BoxCollider), typeof(scriptActiveObject), typeof(scriptInventory));
        Tagged(crate, "Destructable", "Default");
        crate.GetComponent<scriptInventory>().maxHealth = 3;
        crate.GetComponent<scriptInventory>().itemPrototype = item;
        crate.GetComponent<scriptInventory>().inventory = new List<InventoryItem> { Stock(ItemType.Monies, 20), Stock(ItemType.HealthPotion, 1) };
        Obj("Graficks", crate.transform, typeof(SpriteRenderer));

        GameObject exit = Obj("Exit", null, typeof(BoxCollider), typeof(scriptExit), typeof(scriptFoundObject));
        Trigger(exit, 0.8f);
        Obj("mmQuad", exit.transform, typeof(MeshRenderer));

        GameObject floor = Obj("Floor", null, typeof(MeshRenderer), typeof(BoxCollider));
        floor.layer = LayerMask.NameToLayer("Floor");
        // A flat 10 by 10 collider with zero height, on the Floor layer.
        floor.GetComponent<BoxCollider>().size = new Vector3(10, 0, 10);
        GameObject darkness = Obj("Darkness", null);
        Obj("Quad", darkness.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material { color = Color.black };
        Obj("mmQuad", darkness.transform, typeof(MeshRenderer));

        // The scene: camera with the in-game UI, minimap, event system, and the Stepper that runs the floor.
        GameObject cam = Obj("Main Camera", null, typeof(Camera), typeof(scriptCamera));
        cam.tag = "MainCamera";
        // The UI canvas InGameUI sits under UICamera, a child of Main Camera. Everything GameMenu
        // and LogWindow build hangs below it.
        Transform canvas = UI("InGameUI", Obj("UICamera", cam.transform).transform).transform;
        scriptMenu menu = GameMenu(canvas);
        scriptLogWindow log = LogWindow(canvas);
        GameObject loading = UI("LoadingScreen", canvas, typeof(scriptLoadingScreen));
        // Uses the LoadingScreen layer that Register named.
        loading.layer = LayerMask.NameToLayer("LoadingScreen");
        loading.GetComponent<scriptLoadingScreen>().loadingText = Label("LoadingText", loading.transform, "");
        UI("Slider", loading.transform, typeof(Slider));
        GameObject minimap = Obj("MinimapCamera", null, typeof(Camera), typeof(scriptMinimap));
        minimap.GetComponent<Camera>().orthographicSize = 15;
        Obj("EventSystem", null, typeof(EventSystem));

        // Commands.Map finds this object by the name "Stepper".
        GameObject stepperObj = Obj("Stepper", null, typeof(scriptStepper), typeof(scriptLevelCreate), typeof(scriptSpellParticleEffects));
        scriptStepper stepper = stepperObj.GetComponent<scriptStepper>();
        stepper.menu = menu;
        stepper.logger = log;
        stepperObj.GetComponent<scriptSpellParticleEffects>().spellEffectsList = effects.ToList();
        scriptLevelCreate level = stepperObj.GetComponent<scriptLevelCreate>();
        level.tractor = Prefab(Obj("Tractor", null, typeof(scriptTractor))).gameObject;
        // Of the enemies, only the kobold appears in objectKey. The apprentice and the skeleton
        // reach the level only through enemiesPerLevel.
        level.objectKey = new[] { Prefab(wall), player, item, kobold, Prefab(crate), Prefab(exit) };
        level.floor = Prefab(floor);
        level.darkness = Prefab(darkness);
        level.semidarkness = new Material { name = "Semidarkness", color = new Color(0, 0, 0, 0.5f) };
        level.loadingScreen = loading;
        // One entry per floor, ten in all. For example, the third floor's list holds the kobold
        // and the apprentice, and the skeleton first appears in the sixth.
        Transform[][] byFloor =
        {
            new[] { kobold }, new[] { kobold }, new[] { kobold, apprentice }, new[] { kobold, apprentice }, new[] { apprentice },
            new[] { kobold, apprentice, skeleton }, new[] { apprentice, skeleton }, new[] { apprentice, skeleton },
            new[] { skeleton }, new[] { apprentice, skeleton },
        };
        level.enemiesPerLevel = byFloor.Select(list => new LevelEnemiesList { LevelEnemies = list }).ToArray();
        // Each of these four arrays has two entries, one per stage, at matching indexes.
        level.wallTexturesByStage = new[] { "stone", "brick" }.Select(n => new TextureList { textures = new[] { new Texture2D(n) } }).ToArray();
        level.wallColorsByStage = new[] { new Color(0.8f, 0.8f, 0.8f), new Color(0.8f, 0.5f, 0.4f) };
        level.floorTexturesByStage = new[] { new Texture2D("dirt"), new Texture2D("tiles") };
        level.floorColorsByStage = new[] { Color.white, new Color(0.9f, 0.8f, 0.7f) };
    }

    // The prefabs every wizard (player or enemy) points at.
    static Transform item, cone, touch, line;

    /// <summary>
    /// The player gets two scriptTargetSelect components, told apart only by the fields set here:
    /// the first for SelectingTarget with a size 1 reticle, the second for SelectingTargetArea with
    /// a size 2 reticle.
    /// </summary>
    static Transform Player()
    {
        GameObject p = Character("Player", "wizard", typeof(scriptPlayerController), typeof(scriptPlayer),
            typeof(scriptTargetSelect), typeof(scriptTargetSelect));
        Tagged(p, "Player", "Player");
        scriptTargetSelect[] selects = p.GetComponents<scriptTargetSelect>();
        selects[0].selectingState = GameState.SelectingTarget;
        selects[0].targetingReticle = Reticle("TargetingReticle", 1);
        selects[1].selectingState = GameState.SelectingTargetArea;
        selects[1].targetingReticle = Reticle("AreaTargetingReticle", 2);
        // A one-second burst of 30 particles that destroys itself, kept as a prefab for level-ups.
        p.GetComponent<scriptPlayer>().levelUpParticles = Prefab(Add(Particles("LevelUpParticles", 1, 1, 30), typeof(scriptAutoDestroyParticleSystem))).gameObject;
        Obj("LoSFeelers", p.transform, typeof(scriptLoSFeelers));
        // Deactivated before it becomes a prefab, so the prefab's active state is false.
        p.SetActive(false);
        return Prefab(p);
    }

    /// <summary>
    /// Health goes on the scriptWizard that Character adds, and the stages are stored in the order
    /// they were passed. The death effect is a parent object at height 0.5 holding a ten-second
    /// ether particle system with speed 1, no burst, and an "ether" sound.
    /// </summary>
    static Transform Enemy(string name, string sheet, int health, int xp, Action<scriptAIController> brain,
        params scriptAIController.DefensivenessStage[] stages)
    {
        GameObject e = Character(name, sheet, typeof(scriptAIController), typeof(scriptPathfinder));
        Tagged(e, "Enemy", "Enemies");
        e.GetComponent<scriptWizard>().maxHealth = health;
        scriptAIController ai = e.GetComponent<scriptAIController>();
        ai.enemyName = name;
        ai.xpValue = xp;
        ai.stagesOfDefensiveness = stages;
        ai.possibleItemDrops = new[] { ItemType.HealthPotion, ItemType.EnergyPotion, ItemType.Spell };
        ai.areaTargetingCollider = Reticle(name + "AreaReticle", 2);
        GameObject death = Obj(name + "Death", null);
        death.transform.position = new Vector3(0, 0.5f, 0);
        GameObject ether = Add(Particles("EtherEffects", 10, 10, 0), typeof(AudioSource), typeof(scriptAudioPitchShifter), typeof(scriptXPOrbsSeekPlayer));
        // With worldPositionStays false, the ether keeps its local position under the death object
        // instead of its world position.
        ether.transform.SetParent(death.transform, false);
        ether.GetComponent<ParticleSystem>().startSpeed = 1;
        ether.GetComponent<AudioSource>().clip = new AudioClip("ether");
        ai.dieFX = Prefab(death);
        brain(ai);
        return Prefab(e);
    }

    // What player and enemies share: a wizard that moves on the grid, with its sprite, particle anchor and minimap mark.
    static GameObject Character(string name, string sheet, params Type[] controllers)
    {
        GameObject c = Obj(name, null, new[] { typeof(BoxCollider), typeof(AudioSource), typeof(scriptAudioPitchShifter),
            typeof(scriptActiveObject), typeof(scriptWizard) }.Concat(controllers).ToArray());
        c.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
        scriptWizard wizard = c.GetComponent<scriptWizard>();
        wizard.dieSound = new AudioClip("die");
        wizard.itemPrototype = item;
        wizard.coninator = cone;
        wizard.touchTargeter = touch;
        wizard.lineCollider = line;
        GameObject g = Obj("Graficks", c.transform, typeof(SpriteRenderer), typeof(Animator), typeof(scriptSpriteHandler));
        g.GetComponent<SpriteRenderer>().sprite = new Sprite("idle_0");
        g.GetComponent<scriptSpriteHandler>().spritesheetName = sheet;
        Obj("ParticleEffectAnchor", c.transform).transform.localPosition = new Vector3(0, 0.5f, 0);
        Obj("mmQuad", c.transform, typeof(MeshRenderer));
        return c;
    }

    static scriptAIController.DefensivenessStage Stage(float threshold, params AIMindset[] mindsets) =>
        new scriptAIController.DefensivenessStage { Mindsets = mindsets, HealthThreshold = threshold };

    // An inactive targeting reticle: a trigger one tile wide (size 1) or three (size 2), with its "Graficks".
    static Transform Reticle(string name, int size)
    {
        GameObject r = Obj(name, null, typeof(BoxCollider), typeof(scriptTargetingReticle));
        r.GetComponent<scriptTargetingReticle>().size = size;
        Trigger(r, 2 * size - 1.2f);
        Obj("Graficks", r.transform, typeof(SpriteRenderer));
        r.SetActive(false);
        return Prefab(r);
    }

    // One particle effect per Spell.SpellTypes() index; the physical ones fly faster, collide with the floor and thud as their particles land.
    static Transform[] SpellEffects()
    {
        return Spell.SpellTypes().Select(type =>
        {
            // The name drops the first five characters of the type's name, so SpellEarth becomes
            // "EarthEffect". A type name shorter than five characters would make Substring throw.
            GameObject fx = Add(Particles(type.GetType().Name.Substring(5) + "Effect", 1, 0.5f, 20),
                typeof(scriptAutoDestroyParticleSystem), typeof(scriptSetParticleLayer));
            fx.transform.position = new Vector3(0, 0.5f, 0);
            // Physical, earth and melee effects double the base speed of 2 to 4, collide, and get
            // a "thud" sound.
            if (type is SpellPhysical || type is SpellEarth || type is SpellMelee)
            {
                Add(fx, typeof(AudioSource), typeof(scriptPhysicalEffects));
                fx.GetComponent<AudioSource>().clip = new AudioClip("thud");
                fx.GetComponent<ParticleSystem>().startSpeed = 4;
                fx.GetComponent<ParticleSystem>().collision = true;
            }
            return Prefab(fx);
        }).ToArray();
    }

    /// <summary>
    /// Every effect is non-looping and starts at speed 2. Callers change the speed or add
    /// components afterwards.
    /// </summary>
    static GameObject Particles(string name, float duration, float lifetime, int burst)
    {
        GameObject fx = Obj(name, null, typeof(ParticleSystem));
        ParticleSystem ps = fx.GetComponent<ParticleSystem>();
        ps.loop = false;
        ps.duration = duration;
        ps.startLifetime = lifetime;
        ps.startSpeed = 2;
        ps.burst = burst;
        return fx;
    }

    // The in-game menu under "UICamera/InGameUI/Menu" with its four pages, tabs, bars, popups and dead screen.
    static scriptMenu GameMenu(Transform canvas)
    {
        GameObject m = UI("Menu", canvas, typeof(Animator), typeof(CanvasGroup), typeof(scriptMenu));
        scriptMenu menu = m.GetComponent<scriptMenu>();

        GameObject status = Page("StatusMenu", m.transform, typeof(scriptStatusMenuPage));
        scriptStatusMenuPage statusPage = status.GetComponent<scriptStatusMenuPage>();
        statusPage.playerName = Label("PlayerName", status.transform, "");
        statusPage.healthIndicator = Indicator("Health", status.transform);
        statusPage.energyIndicator = Indicator("Energy", status.transform);
        statusPage.xpIndicator = Indicator("XP", status.transform);
        statusPage.etherText = Label("Ether", status.transform, "");

        GameObject inventory = Page("InventoryMenu", m.transform, typeof(scriptMenuPage));
        // Path creates ItemList/Items under the page. The sample gets Use, Equip and Drop buttons
        // in a Buttons child, which the lines below look up by relative path.
        GameObject itemSample = Sample("ItemOnDisplay", Path(inventory.transform, "ItemList/Items"), menu, typeof(scriptInventoryMenuItem),
            new[] { "ItemName" }, "Use", "Equip", "Drop");
        UI("ItemIcon", itemSample.transform, typeof(Image));
        scriptInventoryMenuItem itemScript = itemSample.GetComponent<scriptInventoryMenuItem>();
        itemScript.myUseButton = itemSample.transform.Find("Buttons/Use").gameObject;
        itemScript.myEquipButton = itemSample.transform.Find("Buttons/Equip").gameObject;
        itemScript.myDropButton = itemSample.transform.Find("Buttons/Drop").gameObject;
        Details(inventory.transform, "ItemDetails", "Category", "Name", "Description");

        GameObject spells = Page("SpellSelectMenu", m.transform, typeof(scriptMenuPage));
        Transform spellList = Path(spells.transform, "SpellList/Spells");
        GameObject spellSample = Sample("SpellOnDisplay", spellList, menu, typeof(scriptSpellMenuItem),
            new[] { "SpellName" }, "Use", "Equip", "Identify", "Memorize");
        scriptSpellMenuItem spellScript = spellSample.GetComponent<scriptSpellMenuItem>();
        spellScript.EquippedIcon = (RectTransform)UI("EquippedIcon", spellSample.transform, typeof(Image)).transform;
        // The equipped icon starts hidden under the spell sample.
        spellScript.EquippedIcon.gameObject.SetActive(false);
        spellScript.myEquipButton = spellSample.transform.Find("Buttons/Equip").gameObject;
        spellScript.myMemorizeButton = spellSample.transform.Find("Buttons/Memorize").gameObject;
        Details(spells.transform, "SpellDetails", "Name", "Category", "Description");

        GameObject library = Page("SpellLibraryMenu", m.transform, typeof(scriptMenuPage));
        GameObject librarySample = Sample("LibrarySpellOnDisplay", Path(library.transform, "LibraryList/Library"), menu,
            typeof(scriptLibraryMenuItem), new[] { "LibraryName", "LibraryCustomName" }, "Identify");
        Details(library.transform, "LibraryDetails", "Name", "Description");

        // Pages and tabs are built in the same order, Status, Inventory, Spells, Library, so index
        // i of MenuPages matches index i of MenuTabs.
        menu.MenuPages = new[] { status, inventory, spells, library }.Select(p => p.GetComponent<scriptMenuPage>()).ToArray();
        menu.MenuTabs = new[] { "Status", "Inventory", "Spells", "Library" }.Select(name =>
        {
            Image tab = UI(name, Path(m.transform, "Tabs"), typeof(Image)).GetComponent<Image>();
            tab.color = new Color(1, 1, 1, 0.5f);
            Label("Text", tab.transform, name);
            return tab;
        }).ToArray();
        menu.ItemOnDisplay = (RectTransform)itemSample.transform;
        menu.SpellOnDisplay = (RectTransform)spellSample.transform;
        menu.LibrarySpellOnDisplay = (RectTransform)librarySample.transform;
        // The header is a label in the same Spells list as the spell sample.
        menu.InInventoryHeader = (RectTransform)Label("InInventoryHeader", spellList, "In Inventory").transform;

        // Path makes one HUD object under the canvas, and all four bars go into it.
        Transform hud = Path(canvas, "HUD");
        menu.HealthBar = UI("HealthBar", hud, typeof(Slider)).GetComponent<Slider>();
        menu.DmgHealthBar = UI("DmgHealthBar", hud, typeof(Slider)).GetComponent<Slider>();
        menu.EnergyBar = UI("EnergyBar", hud, typeof(Slider)).GetComponent<Slider>();
        menu.DmgEnergyBar = UI("DmgEnergyBar", hud, typeof(Slider)).GetComponent<Slider>();
        Popups(canvas, menu);
        menu.DeadScreen = (RectTransform)UI("DeadScreen", canvas, typeof(Animator)).transform;
        return menu;
    }

    // The log window: a text sample (inactive) whose clones are the lines, and its scrollbar.
    static scriptLogWindow LogWindow(Transform canvas)
    {
        GameObject w = UI("LogWindow", canvas, typeof(Image), typeof(scriptLogWindow));
        w.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        Text sample = Label("LogText", Path(w.transform, "Content"), "");
        Add(sample.gameObject, typeof(scriptFadeLog));
        sample.gameObject.SetActive(false);
        w.GetComponent<scriptLogWindow>().textSample = (RectTransform)sample.transform;
        UI("LogScrollbar", w.transform, typeof(Scrollbar), typeof(CanvasGroup));
        return w.GetComponent<scriptLogWindow>();
    }

    static void Town()
    {
        Transform canvas = UI("Canvas", null).transform;
        // The town menu object also carries a scriptPlayer.
        GameObject m = UI("TownMenu", canvas, typeof(Animator), typeof(CanvasGroup), typeof(scriptPlayer), typeof(scriptTownMenu));
        scriptTownMenu town = m.GetComponent<scriptTownMenu>();

        GameObject store = Page("Store", m.transform, typeof(scriptMenuPage));
        GameObject sell = ShopSample("SellItemOnDisplay", Path(store.transform, "SellList/Sell"), town);
        GameObject buy = ShopSample("BuyItemOnDisplay", Path(store.transform, "BuyList/Buy"), town);
        Details(store.transform, "ItemDetails", "Category", "Name", "Description");
        town.monieTrackers = new[] { Label("Monies", store.transform, "") };

        GameObject training = Page("Training", m.transform, typeof(scriptMenuPage));
        Transform upgrades = Path(training.transform, "UpgradeList/Upgrades");
        // Both upgrade samples share one list. The purchasable one has a price label, the other
        // only a name.
        GameObject upgrade = UpgradeSample("UpgradeOnDisplay", upgrades, town, true);
        GameObject upgraded = UpgradeSample("UpgradedOnDisplay", upgrades, town, false);
        Details(training.transform, "TrainingDetails", "Category", "Name", "Description");
        town.etherTrackers = new[] { Label("Ether", training.transform, "") };

        GameObject dungeon = Page("Dungeon", m.transform, typeof(scriptMenuPage));
        // The button's label lets Commands click it as "Head to the Dungeon".
        Label("Text", UI("HeadToTheDungeon", dungeon.transform, typeof(Button)).transform, "Head to the Dungeon");

        town.MenuPages = new[] { store, training, dungeon }.Select(p => p.GetComponent<scriptMenuPage>()).ToArray();
        town.SellItemOnDisplay = (RectTransform)sell.transform;
        town.BuyItemOnDisplay = (RectTransform)buy.transform;
        town.UpgradeOnDisplay = (RectTransform)upgrade.transform;
        town.UpgradedOnDisplay = (RectTransform)upgraded.transform;
        // The three spells have a count of 0 and differ only in strength (5, 10, 20). The other
        // entries carry counts.
        town.ItemsToBuy = new List<InventoryItem>
        {
            Stock(ItemType.Spell, 0, 5), Stock(ItemType.Spell, 0, 10), Stock(ItemType.Spell, 0, 20),
            Stock(ItemType.HealthPotion, 5), Stock(ItemType.EnergyPotion, 5), Stock(ItemType.Identifier, 3), Stock(ItemType.PortalStone, 3),
        };
        // The town menu is passed as the scriptMenu, so its popups are found by Commands.Report's
        // menu scan just like the dungeon menu's.
        Popups(canvas, town);
        Obj("EventSystem", null, typeof(EventSystem));
    }

    static GameObject ShopSample(string name, Transform list, scriptTownMenu town)
    {
        // No button names are passed, so shop entries get no Buttons box.
        GameObject s = Sample(name, list, town, typeof(scriptShopMenuItem), new[] { "ItemName", "ItemPrice" });
        UI("ItemIcon", s.transform, typeof(Image));
        s.GetComponent<scriptShopMenuItem>().shopMenu = town;
        return s;
    }

    static GameObject UpgradeSample(string name, Transform list, scriptTownMenu town, bool purchasable)
    {
        GameObject s = Sample(name, list, town, typeof(scriptUpgradeMenuItem), purchasable ? new[] { "UpgradeName", "UpgradePrice" } : new[] { "UpgradeName" });
        s.GetComponent<scriptUpgradeMenuItem>().shopMenu = town;
        s.GetComponent<scriptUpgradeMenuItem>().purchasable = purchasable;
        return s;
    }

    // A store entry as the inspector holds it: type, count and spell strength set; its spell a Spell with default fields.
    static InventoryItem Stock(ItemType type, int count, float spellStrength = 0)
    {
        // GetUninitializedObject skips constructors and field initializers, so every field not set
        // here, in the entry and in the Spell, starts at zero or null until Fill reaches it.
        InventoryItem entry = (InventoryItem)RuntimeHelpers.GetUninitializedObject(typeof(InventoryItem));
        entry.type = type;
        entry.count = count;
        entry.spellStrength = spellStrength;
        entry.spell = (Spell)RuntimeHelpers.GetUninitializedObject(typeof(Spell));
        return entry;
    }

    // A menu page: its CanvasGroup, and a scrollbar to select when it holds nothing else.
    static GameObject Page(string name, Transform menu, Type script)
    {
        GameObject page = UI(name, menu, typeof(CanvasGroup), script);
        // The script must be or derive from scriptMenuPage, or GetComponent returns null and this
        // assignment throws.
        page.GetComponent<scriptMenuPage>().defaultButton = UI("Scrollbar", page.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
        return page;
    }

    // A list entry sample (inactive; its clones are the entries) with its labels and its context menu of buttons.
    static GameObject Sample(string name, Transform list, scriptMenu menu, Type script, string[] labels, params string[] buttons)
    {
        GameObject s = UI(name, list, typeof(Button), typeof(Animator), script);
        foreach (string label in labels) Label(label, s.transform, "");
        // The script type must derive from scriptMenuItem, or the cast throws.
        scriptMenuItem entry = (scriptMenuItem)s.GetComponent(script);
        entry.menu = menu;
        if (buttons.Length > 0)
        {
            GameObject box = UI("Buttons", s.transform, typeof(CanvasGroup));
            // The context buttons start non-interactable and inactive with their sample.
            box.GetComponent<CanvasGroup>().interactable = false;
            entry.defaultButtonList = buttons.Select(b => (Selectable)UI(b, box.transform, typeof(Button)).GetComponent<Button>()).ToArray();
        }
        s.SetActive(false);
        return s;
    }

    // "NAME/Buffer/FIELD/Text" for each field: where a menu writes the details of the selected entry.
    static void Details(Transform page, string name, params string[] fields)
    {
        // For example, Details(page, "ItemDetails", "Name") makes ItemDetails/Buffer/Name/Text.
        // Further fields reuse the same ItemDetails/Buffer.
        foreach (string field in fields) Label("Text", Path(page, name + "/Buffer/" + field), "");
    }

    // A status bar: a Slider and its caption.
    static Transform Indicator(string name, Transform parent)
    {
        GameObject i = UI(name, parent);
        UI("Bar", i.transform, typeof(Slider));
        Label("Cap", i.transform, "");
        return i.transform;
    }

    // The popup and prompt samples (inactive) a menu clones.
    static void Popups(Transform canvas, scriptMenu menu)
    {
        // Both samples share the Popups object, whose children Commands.Report scans. The inactive
        // samples are skipped there and only their clones print.
        Transform popups = Path(canvas, "Popups");
        GameObject popup = UI("PopupSample", popups, typeof(scriptPopup));
        Label("PopupTitle", popup.transform, "");
        PopupButton("PopupButton", popup, "");
        GameObject prompt = UI("PromptSample", popups, typeof(scriptPopup));
        Label("PromptTitle", prompt.transform, "");
        UI("PromptInput", prompt.transform, typeof(InputField));
        // The prompt's button is labeled "OK". The plain popup's button gets an empty label.
        PopupButton("PromptOkButton", prompt, "OK");
        foreach (GameObject p in new[] { popup, prompt })
        {
            p.GetComponent<scriptPopup>().menu = menu;
            p.SetActive(false);
        }
        menu.PopupSample = (RectTransform)popup.transform;
        menu.PromptSample = (RectTransform)prompt.transform;
    }

    static void PopupButton(string name, GameObject popup, string text)
    {
        GameObject b = UI(name, Path(popup.transform, "Buttons"), typeof(Button), typeof(scriptPopupButton));
        b.GetComponent<scriptPopupButton>().PopupParent = popup.GetComponent<scriptPopup>();
        Label("ButtonName", b.transform, text);
    }

    // Helpers.

    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        GameObject go = new GameObject(name);
        // With false, the new object keeps its local values under the parent. A null parent leaves
        // it at the root.
        if (parent) go.transform.SetParent(parent, false);
        return Add(go, types);
    }

    static GameObject Add(GameObject go, params Type[] types)
    {
        // Every component is recorded so that Build can Fill it. Calls outside a Build only
        // accumulate until the next Build clears the list.
        foreach (Type t in types) parts.Add(go.AddComponent(t));
        return go;
    }

    // A UI object: its transform is a RectTransform.
    static GameObject UI(string name, Transform parent, params Type[] types) => Obj(name, parent, new[] { typeof(RectTransform) }.Concat(types).ToArray());

    static Text Label(string name, Transform parent, string text)
    {
        Text t = UI(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    // The UI object at "a/b/c" under root, made where missing.
    static Transform Path(Transform root, string path)
    {
        // Find looks only at direct children by name, so each segment reuses an existing child or
        // creates a UI object. Repeated calls such as Path(canvas, "Popups") share one object.
        foreach (string name in path.Split('/')) root = root.Find(name) ?? UI(name, root).transform;
        return root;
    }

    static GameObject Tagged(GameObject go, string tag, string layer)
    {
        go.tag = tag;
        // Layer names resolve through the names that Register copied in.
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    static GameObject Trigger(GameObject go, float size)
    {
        // The object must already have a BoxCollider. The size sets x and z, with a height of 1.
        BoxCollider box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(size, 1, size);
        return go;
    }

    static Transform Prefab(GameObject root) => Host.MakePrefab(root).transform;

    // Unity's serializer leaves no serialized string, array, List or [Serializable] class field null.
    static void Fill(object o, int depth)
    {
        for (Type t = o.GetType(); t != null && t.Assembly == typeof(Spell).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // At depth 7 every field is skipped, which stops the walk when Plain classes refer
                // to each other.
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || depth > 6) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    // For example, a null string[] becomes string[0] and a null List<int> becomes
                    // an empty list.
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (Plain(ft)) v = New(ft);
                    else continue;
                    f.SetValue(o, v);
                }
                if (Plain(ft))
                {
                    Fill(v, depth + 1);
                }
                else if (v is IList list)
                {
                    // Elements are checked by their runtime type, and null elements are skipped.
                    foreach (object e in list) if (e != null && Plain(e.GetType())) Fill(e, depth + 1);
                }
            }
        }
    }

    /// <summary>
    /// The attribute must sit on the class itself, not be inherited. Delegates and
    /// UnityEngine.Object types are excluded, because those are references, not nested data.
    /// </summary>
    static bool Plain(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(Spell).Assembly
        && !typeof(Delegate).IsAssignableFrom(t) && !typeof(UnityEngine.Object).IsAssignableFrom(t);

    /// <summary>
    /// A parameterless constructor, public or not, runs with its field initializers. Without one,
    /// the object is created uninitialized with all fields zeroed.
    /// </summary>
    static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
        ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
}
