/// <summary>
/// Enumerations shared across the game. scriptWall writes ObjectKeyNames cells into the level map.
/// scriptWizard moves GameState between Playing and the targeting states while a spell waits for
/// its targets, and picks the PlayerCasting or Casting StepStage. Member order fixes each enum's
/// numeric values, and the first member is each enum's default.
/// </summary>
[System.Serializable]
public enum AIBehavior
{
	Stop, FallOff, TurnBack, TurnRight, TurnLeft
}
[System.Serializable]
public enum AIMindset
{
	Defensive, Offensive, Protect, PushAway, RunAway,
}
[System.Serializable]
public enum DesiredEnemy
{
	Player, Enemy, Anything
}
[System.Serializable]
public enum ElementalType
{
	Physical, Fire, Ice, Earth, Air
}
[System.Serializable]
public enum GameState
{
	/// <summary>
	/// FinishCastingSpell waits until the state returns to Playing, so any selecting state or
	/// SpellTraveling holds back a cast's effect.
	/// </summary>
	Building, InMenu, Playing, Paused, Dying, SelectingTarget,  SelectingTargetArea, SelectingSpellAsTarget, EnemySelectingTarget,
	SpellTraveling,
}
/// <summary>
/// Identifier, PortalStone, EnergyPotion and HealthPotion items are the ones scriptWizard.UseItem
/// accepts; Spell items are cast or memorized instead.
/// </summary>
[System.Serializable]
public enum ItemType
{
	Spell, Identifier, PortalStone, EnergyPotion, HealthPotion, KoboldGrease, SplintMail, DragonsTooth, Monies
}
[System.Serializable]
public enum LevelCreatorState
{
	Initial, CreateRooms, LayFloor, ConnectRoomsFirstPass, ConnectRoomsSecondPass, ConnectRoomsThirdPass, Tractors, CreateKeyItems, AddNoise,
	AddEnemies, AddItems, MakeBorders, Building, ActivatePlayer, ClearLoadingScreen, Finished
}
[System.Serializable]
public enum MenuPage
{
	Status, Inventory, SpellSelect, SpellLibrary
}
[System.Serializable]
public enum ObjectKeyNames
{
	Blank, Wall, Player, Item, Enemy, Destructable, Exit
}
[System.Serializable]
public enum SpellAttribute
{
	/// <summary>
	/// The values 1 and 2 are separate bits, so both attributes can be combined in one value.
	/// </summary>
	AffectsWalls = 1,
	Knockback = 2
}
[System.Serializable]
public enum SpellComponent
{
	Name, Effect, Strength, Delivery, Duration, Attributes
}
[System.Serializable]
public enum SpellTarget
{
	Spell, Self, Select, Area, Touch, Missile, Spray
}
[System.Serializable]
public enum StepStage
{
	Ticks, Deciding, PlayerCasting, ReactToPlayerCasting, Moving, Casting, None, Error
}
[System.Serializable]
public enum TractorState
{
	Initial, Plowing, Finished
}
[System.Serializable]
public enum Upgrades
{
	HealthUp1, HealthUp2, HealthUp3, HealthUp4, HealthUp5, ThrowItems, ReducePhysical1, ReducePhysical2, LessDamageSelf, HealthRegen,
	SpellResist, Melee1, Melee2, Melee3, Melee4, WalkEasy, Stealth, Dodge, Crit,
	EnergyUp1, EnergyUp2, EnergyUp3, EnergyUp4, EnergyUp5, ReducedCost, MoreCharges1, MoreCharges3, EnergyRegen,
	SenseEnemies, ShowRange, MemorizeSlot2, MemorizeSlot3, MemorizeSlot4, MemorizeSlot5,
	KeepNames, AutoID, KnowCharges,
	Creation,
	InventorySlots1, InventorySlots2, InventorySlots3, SellHigh, BuyLow, FindMore
}
[System.Serializable]
public enum WordSegmentTypes
{
	StartConsonants, Vowel, EndConsonants, Finish,
}
