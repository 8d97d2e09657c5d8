/*
 * Holds the player's progress in static fields that outlive any one player object: name, spells,
 * inventory, money, health, energy, ether, upgrades, XP and level. A player component reads and
 * writes these fields. InitHealthAndEnergy has to run after Awake, because it sizes the
 * character's maximums from the level and upgrades and then restores saved values. Gaining XP adds
 * both ether and XP, and each level crossed queues a "Level Up" condition that rebuilds max
 * health. tentativeXP is per-object XP that is credited when the object is destroyed.
 */
using System; 
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class scriptPlayer : MonoBehaviour
{
	scriptWizard wizardness;

	scriptCharacter character;

	[NonSerialized]
	static string playerName = "Player";

	[NonSerialized]
	static List<Spell> memorizedSpells;

	[NonSerialized]
	static List<InventoryItem> inventory;
	[NonSerialized]
	static int monies;

	/// <summary>
	/// A health or energy of -1 means no saved value, so InitHealthAndEnergy falls back to the
	/// character's maximum.
	/// </summary>
	[NonSerialized]
	static int health = -1;
	[NonSerialized]
	static int energy = -1;
	[NonSerialized]
	static int ether;
	/// <summary>
	/// Bit flags indexed by the Upgrades enum value, so there is room for 64 values.
	/// </summary>
	[NonSerialized]
	static long upgrades;
	[NonSerialized]
	static int xp;

	[NonSerialized]
	static int level = 1;

	public GameObject levelUpParticles; 

	[NonSerialized]
	public static List<string> seenSpells;

    /// <summary>
    /// Counts XP promised during this object's life; OnDestroy credits whatever exceeds the real
    /// xp.
    /// </summary>
    int tentativeXP; 

	public virtual void Awake()
	{
		wizardness = GetComponent<scriptWizard>();
		character = GetComponent<scriptCharacter>();
		InitInventory();
        InitSeenSpells();
        // Starting from the current static xp means that only later AddTentativeXP calls create a
        // difference.
        tentativeXP = xp; 
	}

	//** this should only be called one time - at the start of the game
	public static void UnloadPlayer()
	{
		playerName = "Player"; 
		memorizedSpells = null;
		inventory       = null;
		monies          = 0;
        health          = -1;
        energy          = -1;
		ether           = 0;
		upgrades        = 0;
        xp              = 0;
        level           = 1;
        seenSpells      = null;
	}

	/// <summary>
	/// Clears only health, energy, XP and level; inventory, spells, money, ether, upgrades and seen
	/// spells carry over.
	/// </summary>
	public static void TownReset(){
		health = -1;
        energy = -1;
        xp     = 0;
        level  = 1;
	}

//The playername legacy no longer should be and really never was very meaningful, but strangely now is
	public virtual string GetName()
	{
		return playerName;
	}

	public virtual void SetName(string newName)
	{
		playerName = newName;
	}

	public virtual void InitHealthAndEnergy()
	{
		if(!character || !wizardness) return;
		// Saved before recalculation, so the values from before the call decide between a fresh
		// maximum and a restore.
		int h = health;
		int e = energy; 
        RecalculateHealth();
        RecalculateEnergy();
		// The sentinel -1 takes the new maximum; otherwise the saved value is pushed back onto the
		// character.
		if(h < 0) health = character.maxHealth;
		else
        {
			health = h;
            character.setHealth(health);
        }
        if(e < 0) energy = wizardness.maxEnergy;
		else
        {
			energy = e;
            wizardness.setEnergy(energy);
        }
	}

	void InitInventory()
	{
        if(memorizedSpells == null) memorizedSpells = new List<Spell>();
		if(inventory == null) inventory = new List<InventoryItem>();
	}

	public virtual List<Spell> GetMemorizedSpells()
	{
		return memorizedSpells; 
	}

	public virtual List<InventoryItem> GetInventory()
	{
		return inventory; 
	}

	public static void AddMonies(int more)
	{
		monies += more; 
	}

	public static int GetMonies()
	{
		return monies; 
	}

	public virtual void AddXP(int more)
	{
		// Ether and XP grow together, but only ether can be spent, through SpendEther.
		ether += more;
        xp += more;
        CheckLevelUp();
	}
    public virtual void AddTentativeXP(int more)
    {
        tentativeXP += more;
    }


	public static int GetEther()
	{
		return ether; 
	}
	
	public static void SpendEther(int cost)
	{
		// Clamped at zero, e.g. ether 10 with cost 15 leaves 0.
		ether = Mathf.Max(ether - cost, 0); 
	}

	public static void AddUpgrade(Upgrades addMe)
	{
		// Adding an upgrade that is already held changes nothing.
		upgrades = upgrades | (1L << (int)addMe);
	}

	/// <summary>
	/// An empty array returns true.
	/// </summary>
	public static bool HasUpgrades(Upgrades[] upgs)
	{
		foreach(Upgrades u in upgs) {
			if(!HasUpgrade(u)) return false; 
		}
		return true; 
	}

	public static bool HasUpgrade(Upgrades upg)
	{
		return (upgrades & (1L << (int)upg)) > 0;
	}

	public virtual int GetHealth()
	{
		return health;
	}

	public virtual void SetHealth(int helf)
	{
		health = helf; 
	}

	public virtual int GetEnergy()
	{
		return energy;
	}

	public virtual void SetEnergy(int enrg)
	{
		energy = enrg; 
	}

    public virtual int GetLevel()
    {
        return level; 
    }

    void RecalculateHealth()
    {
        int healthAdjust = 2;
        if(HasUpgrade(Upgrades.HealthUp1)) healthAdjust += 1; 
        if(HasUpgrade(Upgrades.HealthUp2)) healthAdjust += 1; 
        if(HasUpgrade(Upgrades.HealthUp3)) healthAdjust += 1; 
        if(HasUpgrade(Upgrades.HealthUp4)) healthAdjust += 1; 
        if(HasUpgrade(Upgrades.HealthUp5)) healthAdjust += 1; 
        // The base is 2 per level above 1 plus 1 for each health upgrade; e.g. level 3 with two
        // upgrades gives 10 + 4 * 2 = 18.
        character.AdjustMaxHealth(10 + healthAdjust * (level - 1));
    }

    void RecalculateEnergy()
    {
        // 100 base plus 25 for each of the first four upgrades and 50 for the fifth, so up to 250;
        // unlike health it does not depend on level.
        int energyAdjust = 100;
        if(HasUpgrade(Upgrades.EnergyUp1)) energyAdjust += 25; 
        if(HasUpgrade(Upgrades.EnergyUp2)) energyAdjust += 25; 
        if(HasUpgrade(Upgrades.EnergyUp3)) energyAdjust += 25; 
        if(HasUpgrade(Upgrades.EnergyUp4)) energyAdjust += 25; 
        if(HasUpgrade(Upgrades.EnergyUp5)) energyAdjust += 50;  //who needs the sorcerer upgrade line?
        wizardness.AdjustMaxEnergy(energyAdjust);
    }

    /// <summary>
    /// Loops so a large XP gain queues one condition per level crossed, each carrying the
    /// incremented level as its strength; e.g. 40 XP at level 1 passes 5 and 32 but not 117, giving
    /// levels 2 and 3.
    /// </summary>
    void CheckLevelUp()
    {
        while(xp >= NextLevelXP()) character.AddCondition(new Condition(LevelUp, 1, ++level, "Level Up"));
    }

    int XPForLevel(int lvl)
    {
       // Total XP needed for a level is (2 + (lvl-1)^2)^2 - 4: level 1 is 0, 2 is 5, 3 is 32, 4 is
       // 117.
       return (int)(Mathf.Pow(
            2 + Mathf.Pow(lvl - 1, 2f)
       , 2f) - 4);
    }

    int NextLevelXP()
    {
        return XPForLevel(level + 1); 
    }

    public virtual int XPDifferenceToLevelUp()  //the amount that you need to advance to the next level
    {
        // Example: at level 2 this is 32 - 5 = 27.
        return NextLevelXP() - XPForLevel(level);
    }

    public virtual int XPSinceLastLevel()       //the amount that you have advance since you advanced a level 
    {
        // Example: 20 XP at level 2 gives 20 - 5 = 15.
        return xp - XPForLevel(level);
    }

    string LevelUp(int strength, scriptCharacter chrc)
    {
        if(levelUpParticles) {
            // Adds the prefab's own position to the player's, so the prefab's stored position
            // works as an offset.
            GameObject newParticles = Instantiate(levelUpParticles, transform.position + levelUpParticles.transform.position, levelUpParticles.transform.rotation) as GameObject;
        }
        // Runs when the condition fires, so max health follows the level that is current then.
        RecalculateHealth();
        return chrc.getNameProgressive() + " reached level " + strength + "!"; 
    }

    static void InitSeenSpells()
    {
        if(seenSpells == null) seenSpells = new List<string>();
    }

    public static void AddToSeenSpells(Spell spell)
    {
        AddToSeenSpells(spell.getKey());
    }

    public static void AddToSeenSpells(string spellName)
    {
        InitSeenSpells();
        // Keeps keys unique; repeated sightings are ignored.
        if(!seenSpells.Contains(spellName)) seenSpells.Add(spellName);
    }

    public virtual void OnDestroy()
    {
        if(character) {
            // Only a surplus is credited, and AddXP can queue level-up conditions.
            if(xp < tentativeXP) {
                AddXP(tentativeXP - xp);
                // Nulled so the LevelUp call below spawns no particles on an object being
                // destroyed.
                levelUpParticles = null;
                if(character.IndexOfCondition("Level Up") >= 0)
                    LevelUp(level, character);
            }
        }
    }
}
