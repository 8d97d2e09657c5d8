/*
 * xUnit tests of combat and of the spell rules. Most build floor 1 of a seeded dungeon with its
 * generated enemies removed, place prefab enemies at offsets from the player, give the player a
 * spell and drive the game with commands such as press, hold and frames; they then check the log
 * text, health, energy and scene state. The others call Spell, SpellLanguage and Condition
 * directly, reaching private static members by reflection, to check point values, reach, allowed
 * attributes, names and condition ticks. The helpers go in order: Floor, then Place and Equip,
 * then PressCastSpell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 4, 5 and 6: casting, enemies, death and rewards; and the spell rules under them.
public class CombatTests
{
    /// <summary>
    /// Indexes into Spell.SpellTypes(), as Spell.New takes them.
    /// </summary>
    const int Fire = 0, Earth = 2, Poison = 4, Heal = 6, Teleport = 8, Fatigue = 9, BuildWall = 10, RestoreEnergy = 14;

    /// <summary>
    /// Invokes a non-public static method by name and returns its boxed result.
    /// </summary>
    static object Static(Type type, string name, params object[] args) =>
        type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    // Floor 1 of seed 3 (the player stands in an open room, facing north) with the generated enemies taken away,
    // so that only the enemies a test places act.
    static Game Floor(out scriptWizard me)
    {
        Game game = Game.Dungeon(3);
        // ToList takes a snapshot, so destroying enemies does not alter the sequence being walked;
        // each enemy is cleared from the level's moving-object grid and unregistered before it is
        // destroyed.
        foreach (GameObject enemy in Host.AllObjects().Where(g => g.GetComponent<scriptAIController>()).ToList())
        {
            game.Level.updateLevelMovingObjects(Game.Tile(enemy.transform).x, Game.Tile(enemy.transform).y, null);
            game.Level.UnregisterEnemy(enemy.transform);
            UnityEngine.Object.Destroy(enemy);
        }
        game.Run("frames 1");
        me = game.Player.GetComponent<scriptWizard>();
        return game;
    }

    // An enemy of the Generator scene's prefabs, put (as the level puts its enemies) at the player's tile + (dx, dz).
    static scriptWizard Place(Game game, string name, int dx, int dz)
    {
        Transform prefab = game.Level.enemiesPerLevel.SelectMany(l => l.LevelEnemies).First(t => t.name == name);
        // A tile's y is the grid row, which is the world z.
        int x = Game.Tile(game.Player.transform).x + dx, z = Game.Tile(game.Player.transform).y + dz;
        // An occupied or blocked tile fails the test with its coordinates.
        Assert.True(game.Level.CanMoveTo(x, z), "tile " + x + "," + z + " is not free");
        // Grid coordinates are world x and z, at floor height 0.
        Transform enemy = (Transform)UnityEngine.Object.Instantiate(prefab, new Vector3(x, 0, z), prefab.rotation);
        // Registered on the grid as the level does it, so movement and CanMoveTo take the enemy
        // into account.
        game.Level.updateLevelMovingObjects(x, z, enemy);
        game.Run("frames 2"); // Start, then InitWizardness gives it its spells and drop
        return enemy.GetComponent<scriptWizard>();
    }

    static Spell Equip(scriptWizard me, int effect, int strength, SpellTarget targeting, int attributes = 0, int duration = 1)
    {
        Spell spell = Spell.New(effect, strength, targeting, attributes, duration);
        me.MemorizeSpell(spell, false);
        // The spell just memorized is the last in the list.
        me.SelectSpell(me.getMemorizedSpells().Count - 1, true);
        return spell;
    }

    // On the player's turn, the CastSpell button.
    static void PressCastSpell(Game game)
    {
        // Waits until play is on, the step is at its deciding stage and the player itself is
        // pending a decision.
        game.Until(() => game.Stepper.getGameState() == GameState.Playing && game.Stepper.getStepStage() == StepStage.Deciding
            && game.Player.GetComponent<scriptActiveObject>().getPending() == StepStage.Deciding, 600);
        game.Run("press CastSpell");
    }

    /// <summary>
    /// The whole console output so far, so assertions also find lines logged earlier.
    /// </summary>
    static string Log(Game game) => game.Output.ToString();

    // The player waits turn after turn (StandStill + SpeedUp) until the condition holds.
    static void WaitUntil(Game game, Func<bool> condition, int max)
    {
        // Holding both buttons lets turns pass without moving; releasing them afterwards leaves no
        // button held for the next commands.
        game.Run("hold StandStill", "hold SpeedUp");
        game.Until(condition, max);
        game.Run("release StandStill", "release SpeedUp");
    }

    [Fact]
    public void Cast_MissileHurtsTheEnemyAheadSpendsItsEnergyAndIsLogged_OrIsRefusedWhenShort()
    {
        using Game game = Floor(out scriptWizard me);
        // Three tiles north, in the line of the player's missile.
        scriptWizard kobold = Place(game, "Kobold", 0, 3);
        Spell fire = Equip(me, Fire, 3, SpellTarget.Missile);
        int energy = me.getEnergy();
        PressCastSpell(game);
        // Fire of strength 3 does 3 damage: the kobold goes from 5 to the 2 checked below.
        game.Until(() => Log(game).Contains("Kobold has received 3 Fire Damage"), 300);
        Assert.Contains("You cast " + fire.getName() + ".", Log(game));
        Assert.Equal(2, kobold.getHealth());
        Assert.Equal(energy - fire.getEnergyCost(), me.getEnergy());

        // One energy short: the cast is refused and logged, no energy is spent and the kobold
        // stays at 2.
        me.setEnergy(fire.getEnergyCost() - 1);
        PressCastSpell(game);
        game.Run("frames 60");
        Assert.Contains("You do not have enough energy to cast " + fire.getName() + "!", Log(game));
        Assert.Equal(2, kobold.getHealth());
        Assert.Equal(fire.getEnergyCost() - 1, me.getEnergy());
    }

    [Fact]
    public void Enemy_SeesThePlayerComesNextToItAndMelees()
    {
        using Game game = Floor(out scriptWizard me);
        // Off the player's row and column, so it must walk to reach melee; CanSee is checked first
        // so its approach follows from sight.
        scriptWizard kobold = Place(game, "Kobold", 2, 3);
        Assert.True(kobold.GetComponent<scriptAIController>().CanSee(game.Player.transform.position));
        WaitUntil(game, () => Log(game).Contains("You have received 2 Physical Damage"), 1500);
        Assert.Contains("Kobold uses Melee Attack.", Log(game));
        // The melee does 2, 10 to 8, and the kobold ends one tile from the player.
        Assert.Equal(8, me.getHealth());
        Assert.Equal(1f, Vector3.Distance(kobold.transform.position, game.Player.transform.position), 3);
    }

    [Fact]
    public void Kill_IsLoggedDropsTheEnemysItemsAndItsXPLevelsThePlayerUp()
    {
        using Game game = Floor(out scriptWizard me);
        // Adjacent to the north, within Touch reach.
        scriptWizard kobold = Place(game, "Kobold", 0, 1);
        kobold.setInventory(new List<InventoryItem> { new InventoryItem(ItemType.HealthPotion, 1) });
        kobold.GetComponent<scriptAIController>().xpValue = 5; // level 2 takes 5 XP
        // Earth at strength 9 exceeds the kobold's 5 health, so one cast kills it.
        Equip(me, Earth, 9, SpellTarget.Touch);
        PressCastSpell(game);
        game.Until(() => kobold.tag == "Corpse", 300);
        Assert.Contains("Kobold has been slain.", Log(game));
        // The inventory is emptied into a scriptItem active on the corpse's tile.
        Assert.Empty(kobold.getInventory());
        Assert.Contains(Host.AllObjects(), g => g.activeInHierarchy && g.GetComponent<scriptItem>() && Game.Tile(g.transform) == Game.Tile(kobold.transform));

        // the death effect's orbs fly to the player and give it the XP; the level up is logged on the next turn
        scriptPlayer player = game.Player.GetComponent<scriptPlayer>();
        game.Until(() => player.GetLevel() == 2, 1000);
        // The xpValue of 5 is also what GetEther reports.
        Assert.Equal(5, scriptPlayer.GetEther());
        WaitUntil(game, () => Log(game).Contains("You have reached level 2!"), 300);
    }

    [Fact]
    public void PlayerDeath_ShowsTheDeadScreenThenThePopupWhoseOKLoadsTheStartScreen()
    {
        using Game game = Floor(out scriptWizard me);
        // At 1 health the kobold's first 2-damage melee is fatal.
        me.setHealth(1);
        Place(game, "Kobold", 0, 1);
        WaitUntil(game, () => Log(game).Contains("You have been slain."), 600);
        Assert.True(GameObject.Find("DeadScreen").GetComponent<Animator>().GetBool("isDead"));
        // At 0.25 seconds a frame, five seconds take 20 frames, within the 40 allowed.
        Time.fixedDeltaTime = 0.25f; // the five seconds the menu waits before asking, in fewer frames
        try { game.Until(() => Log(game).Contains("popup: Return to Start Screen? [OK]"), 40); }
        finally { Time.fixedDeltaTime = 0.02f; }
        // Two frames let the click load the start screen.
        game.Run("click OK GetClicked", "frames 2");
        Assert.Equal("StartScreen", Application.loadedLevelName);
        Assert.Contains("scene StartScreen", Log(game));
    }

    // Job 12: the camera stays over the player; an Earth Spray's effects thud once their particles land on the floor.
    [Fact]
    public void Presentation_TheCameraFollowsThePlayerAndPhysicalEffectsThudWhereTheirParticlesLand()
    {
        using Game game = Floor(out scriptWizard me);
        float step = game.Stepper.getStep();
        game.Run("axis Vertical 1");
        // At least one whole step must pass and the next decision begin before the axis is
        // released.
        game.Until(() => game.Stepper.getStep() >= step + 1 && game.Stepper.getStepStage() == StepStage.Deciding, 300);
        game.Run("axis Vertical 0", "frames 1");
        // The camera sits exactly 9.5 units above the player, within Vector3's == tolerance.
        Assert.Equal(game.Player.transform.position + 9.5f * Vector3.up, Camera.main.transform.position);

        Place(game, "Kobold", 0, 2);
        // A strength-1 spray with a kobold two tiles ahead, so the cone has a target.
        Equip(me, Earth, 1, SpellTarget.Spray);
        PressCastSpell(game);
        ParticleSystem sounding = null;
        // Finds a physical-effects object whose AudioSource has played, its thud, and keeps that
        // object's ParticleSystem.
        game.Until(() => (sounding = Host.AllObjects().Where(g => g.GetComponent<scriptPhysicalEffects>() && g.GetComponent<AudioSource>().plays > 0)
            .Select(g => g.GetComponent<ParticleSystem>()).FirstOrDefault()) != null, 300);
        var particles = new ParticleSystem.Particle[sounding.particleCount];
        sounding.GetParticles(particles);
        // With collision on, the ParticleSystem stub stops a particle that reaches y = 0 at zero
        // velocity; at least one particle must have landed that way.
        Assert.Contains(particles, p => p.position.y == 0 && p.velocity == Vector3.zero);
    }

    [Fact]
    public void PointValues_MultiplyEachComponentsFactor_AndMaximizeKeepsUnderTheBudget()
    {
        float Value(int effect, int strength, SpellTarget t, int attr = 0, int dur = 1) =>
            Spell.New(effect, strength, t, attr, dur).getPointValue();
        // Fire's base factor 2 times strength to the power 1.25: 2 × 9^1.25 ≈ 31.2.
        Assert.Equal(2 * Math.Pow(9, 1.25), Value(Fire, 9, SpellTarget.Self), 3);
        Assert.Equal(2 * 1.3, Value(Fire, 1, SpellTarget.Missile), 4);    // the delivery's factor
        // Touch with attributes 3 multiplies 2 by 1.1 × 1.1 × 1.5 = 1.815, giving 3.63.
        Assert.Equal(2 * 1.1 * 1.1 * 1.5, Value(Fire, 1, SpellTarget.Touch, 3), 4);
        // Poison's base 0.67 times its duration of 4 turns, 2.68.
        Assert.Equal(0.67 * 4, Value(Poison, 1, SpellTarget.Self, 0, 4), 4);
        Assert.Equal(2, Value(Fire, 1, SpellTarget.Self, 0, 4), 4);          // only poison and regeneration last
        // Restore Energy is worth no points at any strength.
        Assert.Equal(0, Value(RestoreEnergy, 9, SpellTarget.Self), 4);
        Spell touch = Spell.New(Fire, 1, SpellTarget.Touch);
        // Touch Fire at strength 1 is worth 2.2 points; its ether cost is 11.
        Assert.Equal(3, touch.getEnergyCost());                            // 2.2 rounded up
        Assert.Equal(11, touch.getEtherCost());

        Assert.Equal(2, (int)Static(typeof(Spell), "MaximizeStrength", 2f, 6f));   // 2*2^1.25 = 4.8 < 6 <= 2*3^1.25
        Assert.Equal(1, (int)Static(typeof(Spell), "MaximizeStrength", 10f, 6f));  // never below 1
        // 0.67 × 8 = 5.36 fits the budget of 6, while 0.67 × 9 = 6.03 does not.
        Assert.Equal(8, (int)Static(typeof(Spell), "MaximizeDuration", 0.67f, 6f, Spell.SpellTypes()[Poison]));
        // Fire does not last, so its duration stays 1 whatever the budget.
        Assert.Equal(1, (int)Static(typeof(Spell), "MaximizeDuration", 0.5f, 6f, Spell.SpellTypes()[Fire]));
        // A fixed seed makes the 300 random spells the same on each run; none may be worth more
        // than its budget of 20.
        UnityEngine.Random.InitState(7);
        for (int i = 0; i < 300; i++) Assert.InRange(Spell.New(20f).getPointValue(), 0, 20);
    }

    [Fact]
    public void CanHit_IsWhatEachDeliveryReaches()
    {
        // A 23 by 23 grid of tiles from -11 to 11 around the caster, ordered by x, then z.
        var around = (from x in Enumerable.Range(-11, 23) from z in Enumerable.Range(-11, 23) select new Vector3(x, 0, z)).ToList();
        // Hits keeps the grid's order, which is why the expected lists run by x, then z.
        List<Vector3> Hits(SpellTarget t) => around.Where(Spell.New(Fire, 1, t).CanHit).ToList();
        Assert.Equal(new[] { Vector3.zero }, Hits(SpellTarget.Self));
        // Touch reaches the four orthogonal neighbours only.
        Assert.Equal(new[] { new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 0, 1), new Vector3(1, 0, 0) }, Hits(SpellTarget.Touch));
        // Missile reaches the caster's whole row and column within the grid, but not the caster's
        // tile.
        Assert.Equal(around.Where(v => v != Vector3.zero && (v.x == 0 || v.z == 0)), Hits(SpellTarget.Missile));
        // Select reaches every tile within targetingRange, the caster's own included; Area reaches
        // the same.
        Assert.Equal(around.Where(v => v.magnitude <= scriptTargetingReticle.targetingRange), Hits(SpellTarget.Select));
        Assert.Equal(Hits(SpellTarget.Select), Hits(SpellTarget.Area));
        // A delivery of SpellTarget.Spell reaches no tile.
        Assert.Empty(Hits(SpellTarget.Spell));

        // Spray: the tiles of the cone a wizard makes of its coninator prefab, facing any of the four ways
        using Game game = new Game("Generator");
        Transform coninator = game.Level.objectKey.First(t => t.tag == "Player").GetComponent<scriptWizard>().coninator;
        // One clone is turned through four 90-degree facings, and the tiles of all four are joined
        // into one set.
        Transform cone = (Transform)UnityEngine.Object.Instantiate(coninator, coninator.position, coninator.rotation);
        var tiles = new HashSet<Vector3>(Enumerable.Range(0, 4).SelectMany(turn =>
        {
            cone.rotation = Quaternion.Euler(0, 90 * turn, 0);
            return cone.GetComponent<scriptConeCollider>().getPositions();
        }));
        // The four facings together cover 36 distinct tiles.
        Assert.Equal(36, tiles.Count);
        Assert.Equal(tiles.OrderBy(v => v.x).ThenBy(v => v.z), Hits(SpellTarget.Spray));
    }

    [Fact]
    public void ValidAttributes_DropWhatTheEffectOrDeliveryCannotUse()
    {
        int Valid(int effect, SpellTarget t) => (int)Static(typeof(Spell), "ValidAttributesFor", effect, t);
        const int walls = (int)SpellAttribute.AffectsWalls, knock = (int)SpellAttribute.Knockback;
        // Fire on Touch keeps both attributes, and on Self only knockback; Fatigue never affects
        // walls, Teleport never knocks back, and BuildWall takes neither.
        Assert.Equal(walls | knock, Valid(Fire, SpellTarget.Touch));
        Assert.Equal(knock, Valid(Fire, SpellTarget.Self));
        Assert.Equal(knock, Valid(Fatigue, SpellTarget.Spray));
        Assert.Equal(walls, Valid(Teleport, SpellTarget.Missile));
        Assert.Equal(0, Valid(Teleport, SpellTarget.Self));
        Assert.Equal(0, Valid(BuildWall, SpellTarget.Area));

        // Spell.New applies the same filter: Fatigue on Touch keeps knockback and loses walls.
        Spell fatigue = Spell.New(Fatigue, 1, SpellTarget.Touch, walls | knock, 1);
        Assert.True(!fatigue.hasAttribute(SpellAttribute.AffectsWalls) && fatigue.hasAttribute(SpellAttribute.Knockback));
        // a wall cannot be built on oneself: it becomes Touch, at strength 1 and without attributes
        Spell wall = Spell.New(BuildWall, 7, SpellTarget.Self, walls | knock, 1);
        Assert.True(wall.CanHit(Vector3.forward) && !wall.CanHit(Vector3.zero));
        Assert.False(wall.hasAttribute(SpellAttribute.AffectsWalls) || wall.hasAttribute(SpellAttribute.Knockback));
        // Touch's factor 1.1 on a value of 4.
        Assert.Equal(4 * 1.1, wall.getPointValue(), 4);
    }

    [Fact]
    public void SpellLanguage_GivesEachSpellOneName_TheSameForTheSameTier()
    {
        FieldInfo abbreviate = typeof(SpellLanguage).GetField("abbreviate", BindingFlags.NonPublic | BindingFlags.Static);
        // Called once before the field is read, so the saved value is the one in force after
        // SpellLanguage's first use.
        SpellLanguage.GetName(Spell.SpellTypes()[Fire], 1, SpellTarget.Self, 0, 1);
        object saved = abbreviate.GetValue(null);
        abbreviate.SetValue(null, false); // abbreviating may join two names into one; without it a part's word shows
        try
        {
            SpellEffect fire = Spell.SpellTypes()[Fire], poison = Spell.SpellTypes()[Poison];
            // A spell's key is the name GetName gives for its effect, strength, delivery,
            // attributes and duration.
            Assert.Equal(SpellLanguage.GetName(fire, 2, SpellTarget.Touch, 1, 1), Spell.New(Fire, 2, SpellTarget.Touch, 1, 1).getKey());
            // names group the values as the identified tiers do
            int[][] Groups(IEnumerable<int> values, Func<int, string> name) => values.GroupBy(name).Select(g => g.ToArray()).ToArray();
            // Strengths 1 to 3, 4 to 6 and 7 to 9 each share one name.
            Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, new[] { 7, 8, 9 } },
                Groups(Enumerable.Range(1, 9), s => SpellLanguage.GetName(fire, s, SpellTarget.Self, 0, 1)));
            // Poison durations share names in the bands 1, 2 to 3, 4 to 7, 8 to 15, 16 to 50 and
            // 51 to 60, each band written as its first and last value.
            Assert.Equal(new[] { "1-1", "2-3", "4-7", "8-15", "16-50", "51-60" }, Groups(Enumerable.Range(1, 60),
                d => SpellLanguage.GetName(poison, 1, SpellTarget.Self, 0, d)).Select(g => g[0] + "-" + g.Last()));
            // Each of the 16 effects, the 7 deliveries and the 4 attribute sets 0 to 3 gets a name
            // of its own.
            Assert.Equal(16, Spell.SpellTypes().Select(e => SpellLanguage.GetName(e, 1, SpellTarget.Self, 0, 1)).Distinct().Count());
            Assert.Equal(7, Enum.GetValues(typeof(SpellTarget)).Cast<SpellTarget>().Select(t => SpellLanguage.GetName(fire, 1, t, 0, 1)).Distinct().Count());
            Assert.Equal(4, Enumerable.Range(0, 4).Select(a => SpellLanguage.GetName(fire, 1, SpellTarget.Touch, a, 1)).Distinct().Count());
        }
        finally { abbreviate.SetValue(null, saved); }
    }

    [Fact]
    public void Condition_TicksOncePerTurnOfItsDurationThenReportsItsExpiry()
    {
        var ticks = new List<int>();
        // Lasts 3 turns, and each tick gets strength 2; the last argument gives the expiry
        // sentence.
        var poison = new Condition((strength, who) => { ticks.Add(strength); return "tick"; }, 3, 2, "Poison", () => "gone");
        // isExpired is evaluated before Tick, so each of the three turns reads "False tick".
        for (int turn = 1; turn <= 3; turn++) Assert.Equal("False tick", poison.isExpired() + " " + poison.Tick(null));
        Assert.Equal("True gone", poison.isExpired() + " " + poison.ReportExpiry());
        // An expired condition's Tick returns an empty string without calling the tick function.
        Assert.Equal(string.Empty, poison.Tick(null));
        Assert.Equal(new[] { 2, 2, 2 }, ticks);

        // A duration of 0 is expired from the start; with no expiry function given, ReportExpiry
        // also returns an empty string.
        var spent = new Condition((strength, who) => { ticks.Add(-1); return "tick"; }, 0, 1, "Level Up");
        Assert.True(spent.isExpired());
        Assert.Equal(string.Empty, spent.Tick(null) + spent.ReportExpiry());
        // The spent condition's function never ran, so only the three poison ticks were recorded.
        Assert.Equal(3, ticks.Count);
    }

    [Fact]
    public void Effects_HealAndRestoreAdd_DamageAndFatigueTake_AsMuchAsThereIsRoomFor()
    {
        using Game game = Floor(out scriptWizard me);
        string Cast(int effect, int strength)
        {
            Spell spell = Spell.New(effect, strength, SpellTarget.Self);
            // The caster targets itself, at its own position.
            spell.setTargets(new[] { me.gameObject }, new[] { me.transform.position });
            return string.Join(" | ", spell.Cast(me));
        }
        // Health 4 of 10 and energy 50; Restore Energy 9 stops at 100.
        me.setHealth(4);
        me.setEnergy(50);
        // (effect, strength, logged, health and energy after): heal adds, up to the maximum; fire takes;
        // fatigue takes five energy a strength, restore gives ten, up to the maximum
        var steps = new[] { (Heal, 3, "You have received <color=#55ff55ff>3 Healing</color>", 7, 50), (Heal, 9, ">3 Healing<", 10, 50),
            (Fire, 2, ">2 Fire Damage<", 8, 50), (Fatigue, 2, ">10 Energy Damage<", 8, 40), (RestoreEnergy, 2, ">20 Energy<", 8, 60),
            (RestoreEnergy, 9, ">40 Energy<", 8, 100) };
        foreach (var (effect, strength, logged, health, energy) in steps)
        {
            // Heal 9 at health 7 logs only the 3 that fit, and Restore Energy 9 at 60 only 40: the
            // logged amount is the amount applied, not the strength asked for.
            Assert.Contains(logged, Cast(effect, strength));
            Assert.Equal((health, energy), (me.getHealth(), me.getEnergy()));
        }
    }
}
