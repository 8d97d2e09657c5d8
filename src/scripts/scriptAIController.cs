using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class scriptAIController : scriptCharacterController {

	[Serializable]
	public class DefensivenessStage {
		public AIMindset[] Mindsets;
		public float HealthThreshold;
	}

	// this is accessible from the inspector, and lets us set who we need to be nice to or mean to
	// as well as dictate our strategies
	public	string				enemyName = "Enemy";
	public	DesiredEnemy		attackTarget = DesiredEnemy.Player;
	public	int					xpValue = 3;
	public	int					LoSDistance = 100;
	public	DefensivenessStage[]stagesOfDefensiveness;
	public	ItemType[]			possibleItemDrops = new ItemType[0];
	public	float				chanceForDrop = 0.5f;
	public	float				chanceForMonies = 0.5f;
	public	bool				hasStarterSpell = false;
	public	float				spellStrength = 10;
	public	int					spellNumber = 0;
	public	int					meleeStrength = -1; // The strength of the melee attack, if we have one.
	public	int[]				specifiedSpellEffectIdx = new int[0];
	public	int[]				specifiedSpellStrength = new int[0];
	public	SpellTarget[]		specifiedSpellTargeting = new SpellTarget[0];
	public	int[]				specifiedSpellAttrs = new int[0];
	public	int[]				specifiedSpellDuration = new int[0];
	public	Transform			areaTargetingCollider;
	public	Transform			dieFX;

	protected	scriptActiveObject	myEnemy = null;
	protected	Vector3				enemyPos = Vector3.zero;
	protected	bool				hasDecidedEarly = false;
	protected	List<Spell>			viableSpells;
	protected	DefensivenessStage	stage = null;
	protected	AIMindset			mindset = AIMindset.Offensive;
	protected	Vector3				wanderTarget;
	protected	Vector3				backupWanderTarget;
	protected	bool				updatePath = false;
	protected	bool				lookingForDoor = false;
	protected	scriptActiveObject	player;
	protected	scriptPathfinder	pf;
	protected	scriptTargetingReticle
								areaReticleScript;
	protected	bool				hasOffensiveOptions = true;
	protected	int					wanderTargetTries = 0;
	const	int					maxWanderTargetTries = 20;
	protected	float				timeOfDeath = -1;

	// Registers with the active object, characterness and level creator, and sets up the area targeting reticle.
	override public void Start() {
		base.Start();

		if(ao) {
			ao.setMakeDecisionCallback(MakeAIDecision);
		}
		if(characterness) {
			characterness.setName(enemyName);
		}

		if(levelCreator) {
			levelCreator.RegisterEnemy(transform);
		}
		FindPlayer();
		pf = GetComponent<scriptPathfinder>();

		wanderTarget = transform.position;

		// Each enemy gets its own clone of the targeting collider. The "Graficks" child is
		// destroyed so it shows nothing, and it stays inactive until AreaTarget.
		Transform instance = Instantiate(areaTargetingCollider, 
										areaTargetingCollider.position,
										areaTargetingCollider.rotation) as Transform;
		instance.gameObject.SetActive(true);
		// Passing false keeps the prefab's local offset under this transform.
		instance.SetParent(transform, false);
		areaReticleScript = instance.GetComponent<scriptTargetingReticle>();
		areaReticleScript.player = transform;
		Transform graphics = instance.Find("Graficks");
		if(graphics) {
			Destroy(graphics.gameObject);
		}
		instance.gameObject.SetActive(false);
	}

	// Initializes the wizardness component, memorizing the spells in the inspector [i.e. -spellNumber-, -hasStarterSpell-], etc.
	override protected IEnumerator InitWizardness() {
		// Waits one frame before touching wizardness.
		yield return null;
		if(wizardness) {
			if(hasStarterSpell) {
				wizardness.MemorizeSpell(Spell.New(true), false);
			}
			for (int i = 0; i < spellNumber; i++) {
				wizardness.MemorizeSpell(Spell.New(spellStrength), false);
			}
			if(meleeStrength > 0) {
				int idx = 0;
				// Finds the index of the melee effect type. If there is none, idx ends at Length
				// and no melee attack is added.
				for (idx = 0; idx < Spell.SpellTypes().Length; idx++) {
					if(Spell.SpellTypes()[idx].GetType() == typeof(SpellMelee)) {
						break;
					}
				}
				if(idx < Spell.SpellTypes().Length) {
					Spell meleeAttack = Spell.New(idx, meleeStrength, SpellTarget.Touch, 0, 1);
					meleeAttack.setExclusiveName("Melee Attack");
					meleeAttack.setUseTerminology("use", "uses");
					wizardness.MemorizeSpell(meleeAttack, false);
				}
			}
			// The specifiedSpell arrays are read in parallel, so each must be at least as long as
			// specifiedSpellEffectIdx.
			for(int i = 0; i < specifiedSpellEffectIdx.Length; i++) {
				wizardness.MemorizeSpell(Spell.New(specifiedSpellEffectIdx[i], 
													specifiedSpellStrength[i],
													specifiedSpellTargeting[i],
													specifiedSpellAttrs[i],
													specifiedSpellDuration[i]), false);
			}
			// The float Range includes both ends, so a chance of 1 always passes.
			if(UnityEngine.Random.Range(0.0F, 1.0F) <= chanceForDrop) {
				ItemType itemToDrop;
				// With no possibleItemDrops, a drop is always monies.
				if(UnityEngine.Random.Range(0.0F, 1.0F) <= chanceForMonies || possibleItemDrops.Length == 0) {
					itemToDrop = ItemType.Monies;
				} else {
					itemToDrop = possibleItemDrops[UnityEngine.Random.Range(0, possibleItemDrops.Length)];
				}
				if(itemToDrop == ItemType.Spell) {
					if(scriptLevelCreate.getFloorNumber() <= 0) {
						// The integer Range excludes its maximum, so the amount is 1 to 9.
						wizardness.AddSpell(Spell.New(), UnityEngine.Random.Range(1, 10), false);
					} else {
						wizardness.AddSpell(Spell.New(scriptLevelCreate.getSpellLevel()), UnityEngine.Random.Range(1, 10), false);
					}
				} else {
					int quantity = 1;
					if(itemToDrop == ItemType.Monies) {
						if(scriptLevelCreate.getFloorNumber() <= 0) {
							// Gives 10 to 99 monies on floor 0 or below.
							quantity = UnityEngine.Random.Range(10, 100);
						} else {
							// Example: a spell level of 3.4 gives 6.8, which rounds to 7 monies.
							quantity = Mathf.RoundToInt(scriptLevelCreate.getSpellLevel() * 2);
						}
					}
					wizardness.AddItem(itemToDrop, quantity, false);
				}
			}
		}
	}

	// Tries to find the player game object, if one exists.
	virtual protected void FindPlayer() {
		if(player) {
			return;
		}
		GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
		if(playerObject) {
			player = playerObject.GetComponent<scriptActiveObject>();
		}
	}

	override public void NewStepReset() {
		FindMyEnemy();
		hasDecidedEarly = false;
	}

	virtual public scriptActiveObject getMyEnemy() 
	{
		return myEnemy;
	}

	/// <summary>
	/// Only a real change marks the path for replanning.
	/// </summary>
	virtual protected void setWanderTarget(Vector3 position) {
		if(wanderTarget != position) {
			wanderTarget = position;
			updatePath = true;
		}
	}

	// The AI's solution step. Performs with priority the following actions:
	// Deciding		if(player is deciding)	The player is currently choosing a spell.
	// PlayerCasting if(player is casting)	The player just cast a spell.
	// Deciding		if(not my turn)			The enemy has already acted.
	// InteractWithE.if(enemyExists)		InteractWithEnemy();
	// Actions w/out -- if(no visible enemy)ActNatural();
	virtual protected StepStage MakeAIDecision() {
		// MoveToward's retry cap counts per decision, because this counter is reset only here.
		wanderTargetTries = 0;
		FindPlayer();
			// Player checks come before the turn check, and these early returns do not call
			// ao.ReleaseLock. The lock is released only after InteractWithEnemy or ActNatural.
			if(player != null && player.getPending() == StepStage.Deciding) 
			{							// <<--+-- note to self: THIS IS BECAUSE PLAYERS AND ENEMIES
			FindPathIfNecessary();		//  THINK UP SPELLS AT DIFFERENT TIMES. monsters will always
			return StepStage.Deciding;	//  go first, so they have to wait for the player to think of
			} else if(player != null && player.getPending() == StepStage.PlayerCasting)// what to cast
										//  before they can decide what to cast.
			{
			FindPathIfNecessary();
			return StepStage.PlayerCasting;
			}
		if(!ao.MyTurnOrNo()) return StepStage.Deciding;
		FindMyEnemy();
		viableSpells = null;
		StepStage stage = StepStage.Deciding;

		if(myEnemy) {
			stage = InteractWithEnemy();
		} else {
			stage = ActNatural();
		}

		ao.ReleaseLock();
		return stage;
	}

	virtual protected void FindMyEnemy() {
		switch(attackTarget) {
		case DesiredEnemy.Player:
			// The player counts as an enemy only while it still carries the "Player" tag and is in
			// sight.
			if(player == null) myEnemy = null; else if(player.transform.tag == "Player") myEnemy = player;
			else myEnemy = null;
			if(myEnemy != null) {
					enemyPos = myEnemy.getDesiredPos();
				if(!this.CanSee(enemyPos)) myEnemy = null;
			}
			break;
		case DesiredEnemy.Enemy:
			float distance = float.PositiveInfinity;
			myEnemy = null;
			GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
			scriptActiveObject otherEnemy;
			float dist;
			foreach(GameObject enemy in enemies) {
				otherEnemy = enemy.GetComponent(typeof(scriptActiveObject)) as scriptActiveObject;
				dist = (otherEnemy.getDesiredPos() - transform.position).magnitude;
				// Picks the nearest visible object tagged "Enemy", skipping our own active object.
				if(otherEnemy != ao && CanSee(otherEnemy.getDesiredPos()) && dist < distance) {
					myEnemy = otherEnemy;
					enemyPos = myEnemy.getDesiredPos();
					distance = dist;
				}
			}
			break;
		}
		// If we're offensive and we have an enemy, move toward it.
		if(mindset == AIMindset.Offensive && myEnemy && hasOffensiveOptions) {
			backupWanderTarget = wanderTarget;
			setWanderTarget(enemyPos);
		}
	}

	// Returns whether a point is within LoS and within LoSDistance.
	public virtual bool CanSee(Vector3 position) {
		// Without a generated grid, sight is a physics linecast against the Wall layer only.
		if(!levelCreator) {
			RaycastHit hit;
			return !Physics.Linecast(position, transform.position, out hit, 1<<LayerMask.NameToLayer("Wall"));
		}
		if(levelCreator.dontGenerate == true) {
			RaycastHit hit;
			return !Physics.Linecast(position, transform.position, out hit, 1<<LayerMask.NameToLayer("Wall"));
		}
		int myX, myY, 
		    theirX, theirY;
		int dx, dy;
		int xd, yd;
		int e;

		// first, calculate the diffs for each axis
		dx = Mathf.RoundToInt(Mathf.Abs(position.x - transform.position.x));
		dy = Mathf.RoundToInt(Mathf.Abs(position.z - transform.position.z));

		// If the movement distance exceeds LoSDistance, no chance of LoS.
		if(dx + dy > LoSDistance) return false;
		
		// then we can calculate our starting point
		myX = Mathf.RoundToInt(transform.position.x);
		myY = Mathf.RoundToInt(transform.position.z);

		// next, determine our movement
		xd = position.x > transform.position.x ? 1 : -1;
		yd = position.z > transform.position.z ? 1 : -1;

		// set our error value up
		e = dx - dy;
		
		// finally, thinking in terms of lines rather than points, start walking the line
		dx *= 2;
		dy *= 2;

		theirX = Mathf.RoundToInt(position.x);
		theirY = Mathf.RoundToInt(position.z);

		// Each pass moves one cell along x or along z, so reaching the target takes about dx + dy
		// passes, which the distance check above keeps within LoSDistance. A wall cell sets i to
		// 0, which ends the walk and returns false. Example: from (0,0) to (3,1), e starts at 2
		// with dx=6 and dy=2, and the walk visits (1,0), (1,1), (2,1), (3,1).
		for(int i = LoSDistance; i > 0; i--) {
			if(theirX == myX && theirY == myY) return true;
			if(levelCreator.AtMapPos(myX, myY) == ObjectKeyNames.Wall) i = 0;
			// we have to move in the x direction
			if(e > 0) {
				// x gets dragged along
				myX += xd;
				// then we adjust our error to reflect that we moved in the 'right' direction?
				// this is confusing
				e -= dy;
			} else {
				// y gets dragged along
				myY += yd;
				// then we adjust error for the movement
				e += dx;
			}
		}
		return false;
	}

	// Decides how to deal with the enemy.
	// Basic scheme:
	//
	// First, configure our mindsets into a list.
	// Then selects a random mindset and removes it from the list.
	//
	// If the mindset is
	// defensive or protect, selects spells to cast on self.
	// push away, selects spells to cast on the enemy.
	// run away, runs away.
	// offensive, chases the enemy if we have offensive spells.
	//
	// If no viable spells are found and the list is empty, run away.
	protected virtual StepStage InteractWithEnemy() {
		ChangeMindset();
		List<AIMindset> mindsets = new List<AIMindset>(stage.Mindsets);
		// Each tried mindset is removed, so each one is tried at most once. stage.Mindsets must
		// not be empty. Offensive with nothing to chase falls out of the final switch and ends in
		// RunAway.
		while(true) {
			int idxToUse = UnityEngine.Random.Range(0, mindsets.Count);
			mindset = mindsets[idxToUse];
			mindsets.RemoveAt(idxToUse);
			switch(mindset) {
			case AIMindset.Protect: case AIMindset.Defensive: 
				DetermineViableSpells(transform.position);
				break;
			case AIMindset.PushAway:
				DetermineViableSpells(enemyPos);
				break;
			case AIMindset.RunAway:
				return RunAway();
			case AIMindset.Offensive:
				DetermineViableSpells(enemyPos);
				if(hasOffensiveOptions) {
					// Forces a replan even when enemyPos equals the current wander target.
					updatePath = true;
					setWanderTarget(enemyPos);
					return ChaseEnemy();
				}
				break;
			}
			if(viableSpells.Count != 0 || mindsets.Count <= 0) {
				break;
			}
		}
		if(viableSpells.Count > 0) {
			switch(mindset) {
			case AIMindset.Protect:
				// fallthrough to pushaway because they both select a spell
			case AIMindset.PushAway:
				// fallthrough to defensive because they both select a spell
			case AIMindset.Defensive:
				PickASpell();
				return StepStage.Casting;
			}
		}
		return RunAway();
	
	}

	// Chooses a stage of defensiveness for the enemy based on their health.
	virtual protected void ChangeMindset() {
		stage = null;
		// Picks the stage with the lowest threshold that is still at or above the current health
		// fraction. Example: at 30 of 100 health with thresholds 1.0, 0.5 and 0.2, it skips 0.2
		// (20 < 30) and picks 0.5. If no stage qualifies, stage stays null, and InteractWithEnemy
		// reads stage.Mindsets.
		foreach(DefensivenessStage testStage in stagesOfDefensiveness) {
			if(characterness.getHealth() > testStage.HealthThreshold * characterness.maxHealth) {
				continue;
			}
			if(stage == null) {
				stage = testStage;
			} else if(testStage.HealthThreshold < stage.HealthThreshold) {
				stage = testStage;
			}
		}
	}

	// Move toward target `enemyPos`. If within range, attack.
	virtual protected StepStage ChaseEnemy() {
		if(isInRange(enemyPos)) {
			Attack();
			return StepStage.Casting;
		}
		if(isAdjacentTo(enemyPos)) return StepStage.None;
		MoveToward();
		return StepStage.Moving;
	}

	// Determines spells which can hit the selected position
	virtual protected void DetermineViableSpells(Vector3 position) {
		System.Type[] validSpellTypes = null;
		switch(mindset) {
		case AIMindset.Offensive:
			validSpellTypes = new System.Type[] {typeof(SpellFire), typeof(SpellIce), typeof(SpellEarth), typeof(SpellLightning), 
				typeof(SpellPoison), typeof(SpellPhysical), typeof(SpellFatigue), typeof(SpellMelee)};
			break;
		case AIMindset.Defensive: case AIMindset.Protect:
			validSpellTypes = new System.Type[] {typeof(SpellHeal), typeof(SpellRegeneration), typeof(SpellTeleport)};
			break;
		case AIMindset.PushAway:
			validSpellTypes = new System.Type[] {typeof(SpellTeleport)};
			break;
		}
		viableSpells = getSpellsThatWouldHit(position, validSpellTypes);
	}

	// Returns whether any viable spells can hit the desired position.
	virtual protected bool isInRange(Vector3 position) {
		DetermineViableSpells(position);
		return viableSpells.Count > 0;
	}

	// returns whether two positions are 'adjacent'
	virtual protected bool isAdjacentTo(Vector3 position) {
		// This needs an exact distance of 1, so only exact unit offsets count as adjacent.
		return (position - transform.position).magnitude == 1;
	}

	// Chooses a viable spell to cast, which includes desirability and targeting.
	virtual protected void Attack() {
		Vector3 vector = enemyPos - transform.position;
		ao.setFacing(new Vector2(vector.x, vector.z));
		if(wizardness) {
			PickASpell();
		}
	}

	// Returns a list of spells which hit at a position.
	public virtual List<Spell> getSpellsThatWouldHit(Vector3 position) {
		getSpellsThatWouldHit(position, new Type[0]);
		return null;
	}

	// Returns a list of spells which hit at a position and are permitted by -validSpellTypes-.
	public virtual List<Spell> getSpellsThatWouldHit(Vector3 position, Type[] validSpellTypes) {
		List<System.Type> validTypes = new List<System.Type>(validSpellTypes);
		List<Spell> spells = new List<Spell>();
		// In the Offensive mindset this counts any affordable, allowed spell as an offensive
		// option even if it cannot reach the target, so the AI keeps chasing an enemy that is out
		// of range.
		if(mindset == AIMindset.Offensive) hasOffensiveOptions = false;
		foreach(Spell spell in wizardness.getMemorizedSpells()) {
			if(spell.getEnergyCost() <= wizardness.getEnergy()) {
				// An empty type list allows every effect type.
				if(validTypes.Count == 0 || validTypes.Contains(spell.getEffect())) {
					if(spell.CanHit(position - transform.position)) {
						spells.Add(spell);
					}
					if(mindset == AIMindset.Offensive) hasOffensiveOptions = true;
				}
			}
		}
		foreach(InventoryItem item in wizardness.getInventory()) {
			if(item.spell != null && item.spell.getEnergyCost() <= wizardness.getEnergy()) {
				if(validTypes.Count == 0 || validTypes.Contains(item.spell.getEffect())) {
					if(item.spell.CanHit(position - transform.position)) {
						spells.Add(item.spell);
					}
					if(mindset == AIMindset.Offensive) hasOffensiveOptions = true;
				}
			}
		}

		return spells;
	}


	// Picks random viable spells and tries to cast them until one succeeds or none are left.
	public virtual void PickASpell() {
		// viableSpells is consumed here, and each failed spell is removed before the next random
		// pick.
		if(viableSpells.Count == 0) return;
		Spell spell = null;
		while(true) {
			int idx = UnityEngine.Random.Range(0, viableSpells.Count);
			spell = viableSpells[idx];
			viableSpells.RemoveAt(idx);

			if(TryToCastSpell(spell) || viableSpells.Count <= 0) return;
		}
	}

	// Attempts to cast a given spell
	virtual protected bool TryToCastSpell(Spell spell) {
		bool success = wizardness.CastSpell(spell, true);
		if(success) {
			// Special-case spells are not recorded as seen.
			if(!spell.isSpecialCase()) scriptPlayer.AddToSeenSpells(spell);
		}
		return success;
	}

	// When we have a path to find, finds the path.
	virtual protected void FindPathIfNecessary() {
		// The flag is cleared even without a pathfinder, so a pending replan is dropped.
		if(updatePath && pf) pf.FindPathTo(wanderTarget);
		updatePath = false;
	}

	// Makes a move. Attempts to move to the next node in scriptPathfinder->path.
	// If path is empty, tries to find one 20 times.
	// If the path cannot be found, GiveUpMovingToward();
	// Else moves toward the next path node.
	// Without pathfinding, picks a random open direction, preferring those toward the target.
	virtual protected void MoveToward() {
		if(pf && levelCreator && levelCreator.dontGenerate != true) {
			while(true) {
				FindPathIfNecessary();
				if(pf.Path.Count == 0) WanderSomewhereElse();
				// The counter is post-incremented, so this loop makes at most 21 passes per
				// decision before giving up with an empty path.
				if(wanderTargetTries++ >= maxWanderTargetTries || pf.Path.Count > 0) break;
			}
			if(pf.Path.Count > 0) {
				// If the next node is blocked and it is the last one, the target itself is
				// occupied, so the AI picks a new target. Otherwise it replans around the block.
				if(!levelCreator.CanMoveTo(Mathf.RoundToInt(pf.Path[0].x), Mathf.RoundToInt(pf.Path[0].z))) {
					if(pf.Path.Count == 1) {
						GiveUpMovingToward();
						return;
					}
					updatePath = true;
					FindPathIfNecessary();
				}
				Vector3 movement = (pf.NextPathNode() - transform.position);
				ao.setVelocity(new Vector2(movement.x, movement.z));
			} else {
				GiveUpMovingToward();
			}
		} else {
			List<Vector2> trueDirections = new List<Vector2>();
			List<Vector2> falseDirections = new List<Vector2>();
			Vector3 direction = new Vector3(1, 0, 0);
			// Rotates the step 90° each pass, giving +x, +z, -x and -z. Open steps with a positive
			// dot product toward wanderTarget are preferred. If all four are walled in, velocity
			// stays zero.
			for(int dirI = 0; dirI < 4; dirI++) {
				if(!isInAWall(transform.position + direction)) {
					if(Vector3.Dot(wanderTarget - transform.position, direction) <= 0) {
						falseDirections.Add(new Vector2(direction.x, direction.z));
					} else {
						trueDirections.Add(new Vector2(direction.x, direction.z));
					}
				}
				direction = new Vector3(-direction.z, 0, direction.x);
			}
			Vector2 targetDirection = Vector2.zero;
			if(trueDirections.Count > 0) {
				targetDirection = trueDirections[UnityEngine.Random.Range(0, trueDirections.Count)];
			} else if(falseDirections.Count > 0) {
				targetDirection = falseDirections[UnityEngine.Random.Range(0, falseDirections.Count)];
				ao.setVelocity(targetDirection);
			}
			ao.setVelocity(targetDirection);
		}
	}

	// Picks a new target and stops moving.
	virtual protected void GiveUpMovingToward() {
		WanderSomewhereElse();
		ao.setVelocity(Vector2.zero);
		return;
	}

	// move AWAY
	virtual protected StepStage RunAway() {
		// If we were heading for the enemy, pick a different target first.
		if(wanderTarget == enemyPos) WanderSomewhereElse();
		return ActNatural();
	}

	// Moves to pathfinding target if not within range. Else, sets a new target.
	virtual protected StepStage ActNatural() {
		// Within 0.1 of the target counts as arrived.
		if(Vector3.Distance(wanderTarget, transform.position) < 0.1f) {
			WanderSomewhereElse();
		}
		MoveToward();
		return StepStage.Moving;
	}

	// Sets the next target for pathfinding.
	virtual protected void WanderSomewhereElse() {
		if(levelCreator) {
			if(levelCreator.dontGenerate != true) {
				// Alternates between a point in a different room and a point in the same room. A
				// different-room result equal to our own position falls back to the same room.
				// Without a generated level, the target never changes here.
				if(lookingForDoor) 
					setWanderTarget(levelCreator.RandomPointInDifferentRoom(transform.position));
				if(!lookingForDoor || wanderTarget == transform.position)
					setWanderTarget(levelCreator.RandomPointInSameRoom(transform.position));
				lookingForDoor = !lookingForDoor;
			}
		}
	}
	// When we've determined we have a single target spell which hits our target, don't show UI and just select that immediately.
	virtual public void SingleTarget() {
		if(mindset == AIMindset.Defensive && wizardness) {
			// A Defensive mindset targets ourselves, before the enemy is considered.
			wizardness.AfterSelectCallback(new GameObject[] {transform.gameObject}, new Vector3[] {transform.position});
			return;
		}
		if(myEnemy && wizardness) {
			wizardness.AfterSelectCallback(new GameObject[] {myEnemy.gameObject}, new Vector3[] {enemyPos});
			return;
		}
		if(wizardness) {
			wizardness.AfterSelectCallback(new GameObject[] {}, new Vector3[] {});
			return;
		}
	}
	// When our spell is area needing, do the setup and select targets.
	virtual public IEnumerator AreaTarget() {
		// A Defensive mindset centres the area on ourselves. Otherwise it uses the enemy, if there
		// is one. With neither, the reticle keeps its last position.
		if(mindset == AIMindset.Defensive) areaReticleScript.transform.position = transform.position;
		else if(myEnemy) areaReticleScript.transform.position = enemyPos;
		areaReticleScript.gameObject.active = true;
		// Leaves the reticle active for 0.1 s before its targets and positions are read.
		yield return new WaitForSeconds(0.1f);
		if(wizardness) {
			wizardness.AfterSelectCallback(areaReticleScript.getTargets(), areaReticleScript.getPositions(), areaReticleScript.transform.position);
		}
		areaReticleScript.gameObject.active = false;
	}

	// Kills the game object, drops its items and gives the player its experience reward.
	override public void Kill() {
		base.Kill();
		if(levelCreator) levelCreator.UnregisterEnemy(transform);
		if(wizardness) wizardness.DropAllItems();
		if(player) player.GetComponent<scriptPlayer>().AddTentativeXP(xpValue);
		// Invoke looks up PlayDeathFX by name, so renaming that method silently stops the effect.
		// It runs 2 s after death.
		Invoke("PlayDeathFX", 2);
	}

	// Manages the death animation. Darkens and fades the sprites, and emits particles from the body.
	virtual protected void PlayDeathFX() {
		StartCoroutine(DarkenSprites());
		if(dieFX) {
			Transform eAnchor = transform.Find("ParticleEffectAnchor");
			// Requires children named "ParticleEffectAnchor" and "EtherEffects" whenever dieFX is
			// set.
			Transform instance = Instantiate(dieFX, eAnchor.position + dieFX.position, dieFX.rotation) as Transform;
			ParticleSystem effect = instance.Find("EtherEffects").GetComponent<ParticleSystem>();
			// The number of particles equals xpValue.
			effect.Emit(xpValue);
		}
	}

	// Darkens the sprite before dissolving it out of the game.
	virtual protected IEnumerator DarkenSprites() {
		// This local value shadows the timeOfDeath field, which stays unchanged.
		float timeOfDeath = Time.time;
		SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
		while(Time.time - timeOfDeath < 1) {
			yield return null;
			foreach(SpriteRenderer spriteRenderer in sprites) {
				// This lerps from the current colour, so the darkening compounds each frame. t
				// grows as elapsed² (0.25 at 0.5 s), and the colour is forced to black after 1 s.
				spriteRenderer.color = new Color(Mathf.Lerp(spriteRenderer.color.r, 0, Mathf.Pow(Time.time - timeOfDeath, 2)),
				                                 Mathf.Lerp(spriteRenderer.color.g, 0, Mathf.Pow(Time.time - timeOfDeath, 2)),
				                                 Mathf.Lerp(spriteRenderer.color.b, 0, Mathf.Pow(Time.time - timeOfDeath, 2)));
			}
		}
		yield return null;
		foreach(SpriteRenderer spriteRenderer in sprites) {
			spriteRenderer.color = Color.black;
		}
		yield return new WaitForSeconds(0.25f);
		timeOfDeath = Time.time;
		while(Time.time - timeOfDeath < 3) {
			yield return null;
			foreach(SpriteRenderer spriteRenderer in sprites) {
				Color c = spriteRenderer.color;
				// Fades alpha over 3 s, also compounding from the current value, and then the
				// object is destroyed.
				c.a = Mathf.Lerp(spriteRenderer.color.a, 0, (Time.time - timeOfDeath) / 3);
				spriteRenderer.color = c;
			}
		}
		Destroy(gameObject);
	}

	// After teleporting, rechecks darkness, picks a new wander target and looks for an enemy.
	override protected void AfterTeleport() {
		if(ao) ao.CheckDark();
		WanderSomewhereElse();
		FindMyEnemy();
	}
}
