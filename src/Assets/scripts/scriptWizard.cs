/*
 * Gives a character spells and energy on top of its inventory. Memorized spells cost energy when
 * cast; inventory spells are free but reduce the item's count. Casting has two stages: a CastSpell
 * overload records what is pending and sets isCasting, then activeObject calls CastSpellCallback,
 * which spends energy or a charge and starts a coroutine. That coroutine waits for targeting to
 * finish, applies the spell and releases the cast lock. Targeting methods switch the stepper's
 * game state and store a callback that AfterSelectCallback or a line collider invokes later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class scriptWizard : scriptInventory {

	/// <summary>
	/// A negative value means no starting spell; otherwise Awake memorizes Spell.New of this index
	/// without logging.
	/// </summary>
	public int startingSpellIndex = -1;
	public int maxEnergy = 100;
	public Transform coninator;
	public Transform touchTargeter;
	public Transform lineCollider;
	private scriptAIController AI;


	private scriptConeCollider myCone;
	private scriptTouchCollider myTouch;
	private List<Spell> memorizedSpells;
	/// <summary>
	/// Index into memorizedSpells when selectedSpellInMemory is true, otherwise into the inventory;
	/// SelectDefaultSpell resets it to memory slot 0.
	/// </summary>
	private int selectedSpellIndex;
	private bool selectedSpellInMemory;
	private bool isCasting;
	private Spell spellBeingCast;
	/// <summary>
	/// Inventory slot whose charge CastSpellCallback consumes, or -1 for a memorized or outside
	/// spell. ResetSpellCastVars restores it, spellBeingCast and freeBeingCast to their defaults
	/// after a cast or a refusal.
	/// </summary>
	private int invIdxBeingCast = -1;
	/// <summary>
	/// True means the pending cast spends no energy. It defaults to true, so inventory casts are
	/// free; only memorized casts, which set it false, or CastSpell(spell, true) cost energy.
	/// </summary>
	private bool freeBeingCast = true;
	/// <summary>
	/// Set by the Select* targeting methods and invoked once a target is chosen through
	/// AfterSelectCallback.
	/// </summary>
	private scriptSpellTargetingCollider.TargetingFunc SpellTargetingCallback;
	private int energy;
	private Vector3 spellTargetCenter;



	public override void Awake()
	{
		base.Awake();

		// Registers the method activeObject calls back to resolve a pending cast; CastSpell itself
		// only marks a spell as pending.
		if(activeObject)
			activeObject.setCastSpellCallback(CastSpellCallback);

		AI = GetComponent<scriptAIController>();

		memorizedSpells = new List<Spell>();
		if(startingSpellIndex >= 0)
			MemorizeSpell(Spell.New(startingSpellIndex), true);

		SelectDefaultSpell();

		isCasting = false;

		energy = maxEnergy;

		// An existing cone collider among the children is reused. Only when none exists is the
		// prefab instantiated and parented with worldPositionStays false, so the prefab's position
		// becomes its local offset from the wizard.
		myCone = GetComponentInChildren<scriptConeCollider>();
		if(!myCone)
		{
			Transform fabCone = (Transform)Object.Instantiate(coninator, coninator.position, coninator.rotation);
			fabCone.SetParent(transform, false);
			myCone = fabCone.GetComponent<scriptConeCollider>();
		}

		myTouch = GetComponentInChildren<scriptTouchCollider>();
		if(!myTouch)
		{
			Transform fabTouch = (Transform)Object.Instantiate(touchTargeter, touchTargeter.position, touchTargeter.rotation);
			fabTouch.SetParent(transform, false);
			myTouch = fabTouch.GetComponent<scriptTouchCollider>();
		}
	}

	public virtual int getEnergy()
	{
		return energy;
	}
	/// <summary>
	/// Unlike AdjustEnergy, this sets energy with no clamping to maxEnergy, then pushes the value
	/// to the player's display.
	/// </summary>
	public virtual void setEnergy(int nerg)
	{
		energy = nerg;

		if(player)
			player.UpdateEnergy(energy);
	}

	public virtual void MemorizeSpell(Spell newSpell)
	{
		MemorizeSpell(newSpell, true);
	}
	public virtual void MemorizeSpell(Spell newSpell, bool logIt)
	{
		// Uses "have" only when the name is "You", so the player's log reads "You have memorized".
		if(logIt) stepper.AddLog(getName() + ((getName() != "You") ? " has" : " have") + " memorized " + "<color=#cc88ffff>" + newSpell.getName() + ".</color>");

		// For the player, the spell is recorded as seen and identified before being added.
		if(player)
		{
			scriptPlayer.AddToSeenSpells(newSpell);
			newSpell.Identify();
		}
			
		memorizedSpells.Add(newSpell);
	}


	/// <summary>
	/// Moves a spell item from inventory into memory, ignoring non-spell slots. The player must pay
	/// the ether cost first: with a cost of 30 and 20 ether, both numbers are logged and the item
	/// stays. Other wizards memorize for free.
	/// </summary>
	public virtual void MemorizeInventorySpell(int index)
	{
		if(inventory[index].type != ItemType.Spell)
			return;

		Spell spell = inventory[index].spell;
		
		if(player)
		{
			if(scriptPlayer.GetEther() < spell.getEtherCost())
			{
				stepper.AddLog("You do not have enough Ether to learn that spell.");
				stepper.AddLog("Needed: " + spell.getEtherCost() + ", Have: " + scriptPlayer.GetEther());
				return;
			}
			else
				scriptPlayer.SpendEther(spell.getEtherCost());
		}

		MemorizeSpell(spell);
		// Removing after memorizing lets the RemoveFromInventory override shift or reset the
		// selection if this slot was equipped.
		RemoveFromInventory(index);
	}

	public virtual void SelectDefaultSpell()
	{
		selectedSpellIndex = 0; 
		selectedSpellInMemory = true;
	}
	public virtual void SelectSpell(int newIndex)
	{
		SelectSpell(newIndex, true);
	}
	/// <summary>
	/// An inventory slot can only be selected if it holds a spell. Reselecting the current slot
	/// changes nothing and only logs for the player.
	/// </summary>
	public virtual void SelectSpell(int newIndex, bool isInMemory)
	{
		if(!isInMemory && inventory[newIndex].type != ItemType.Spell)
			return;

		if(isInMemory == selectedSpellInMemory && selectedSpellIndex == newIndex)
		{
			if(getName() == "You")
				stepper.AddLog("That spell is already equipped.");
			return;
		}
		else
		{
			selectedSpellIndex = newIndex; 
			selectedSpellInMemory = isInMemory;

			if(getName() == "You")
				stepper.AddLog("You have equipped " + "<color=#cc88ffff>" + getSelectedSpell().getName() + ".</color>");
		}
	}

	public virtual int getSelectedSpellIndex()
	{
		return selectedSpellIndex;
	}
	public virtual bool getSelectedSpellInMemory()
	{
		return selectedSpellInMemory;
	}
	public virtual Spell getSpell(int index, bool isFromMemory)
	{
		return (isFromMemory) ? memorizedSpells[index] : inventory[index].spell;
	}
	public virtual Spell getSelectedSpell()
	{
		return getSpell(selectedSpellIndex, selectedSpellInMemory);
	}

	private void ResetSpellCastVars()
	{
		spellBeingCast = null;
		invIdxBeingCast = -1;
		freeBeingCast = true;
	}

	/// <summary>
	/// Casts the equipped spell. From memory it will cost energy; from inventory the slot is
	/// recorded so the callback consumes a charge. A cast that is already pending is refused, and
	/// the pending variables are cleared.
	/// </summary>
	public virtual bool CastSpell()
	{
		if(isCasting)
		{
			print("Still casting!");
			ResetSpellCastVars();
			return false;
		}
		else
		{
			if(selectedSpellInMemory)
				freeBeingCast = false;
			else invIdxBeingCast = selectedSpellIndex;

			return CastSpell(getSelectedSpell());
		}
	}
	/// <summary>
	/// Casts a given slot without changing the selection, under the same rules as the parameterless
	/// overload, plus a check that an inventory slot holds a spell.
	/// </summary>
	public virtual bool CastSpell(int idx, bool isInMemory)
	{
		if(isCasting)
		{
			print("Still casting!");
			ResetSpellCastVars();
			return false;
		}
		
		if(!isInMemory && inventory[idx].type != ItemType.Spell)
		{
			print("That's not a spell!!");
			ResetSpellCastVars();
			return false;
		}

		if(isInMemory)
		{
			freeBeingCast = false;
			return CastSpell(memorizedSpells[idx]);
		}
		else
		{
			invIdxBeingCast = idx;
			return CastSpell(inventory[idx].spell);
		}
	}
	/// <summary>
	/// Used for spells from outside the selection, such as items in UseItem, where passing false
	/// makes the cast free.
	/// </summary>
	public virtual bool CastSpell(Spell theSpell, bool costsEnergy)
	{
		freeBeingCast = !costsEnergy;
		return CastSpell(theSpell);
	}
	/// <summary>
	/// Every overload ends here. It refuses when a cast is pending, or, unless the cast is free,
	/// when the energy cost exceeds current energy: cost 30 with 25 energy fails, cost 25 with 25
	/// passes. It then only marks the spell pending; nothing is spent yet.
	/// </summary>
	public virtual bool CastSpell(Spell theSpell)
	{
		if(isCasting)
		{
			print("Still casting!");
			ResetSpellCastVars();
			return false;
		}

		if(!freeBeingCast && theSpell.getEnergyCost() > energy)
		{
			if(player)
				stepper.AddLog("You do not have enough energy to cast " + "<color=#cc88ffff>" + theSpell.getName() + "!</color>");

			ResetSpellCastVars();
			return false;
		}

		spellBeingCast = theSpell;
		isCasting = true;
		return true;
	}

	/// <summary>
	/// Resolves the pending cast once activeObject reports it is this wizard's turn. With nothing
	/// pending it releases the cast lock at once. With a spell pending but not its turn, it returns
	/// false and leaves the spell pending.
	/// </summary>
	private bool CastSpellCallback()
	{
		if(isCasting && spellBeingCast != null)
		{
			if(activeObject.MyTurnOrNo())
			{
				string addedLog = string.Empty;

				if(!freeBeingCast)
					AdjustEnergy(-spellBeingCast.getEnergyCost());
				
				// A true result from ReduceItemCount is treated as the last charge being used,
				// which queues the exhausted message.
				if(invIdxBeingCast >= 0 && ReduceItemCount(invIdxBeingCast))
					addedLog = "<color=#cc88ffff>" +  spellBeingCast.getName() + "</color>" + " has been exhausted!";
				
				StartCoroutine(FinishCastingSpell(addedLog));
				// isCasting is cleared here, before the coroutine has applied the spell.
				isCasting = false;
				return true;
			}
		}
		else activeObject.ReleaseCastLock();

		return false;
	}




	/// <summary>
	/// Waits 0.2 s, then lets the spell compute its targets, which may switch the game state into a
	/// selecting or traveling state. It then waits frame by frame until the state is back to
	/// Playing before applying effects and logging.
	/// </summary>
	private IEnumerator FinishCastingSpell(string addedLog)
	{
		yield return new WaitForSeconds(0.2f);
		
		spellBeingCast.CalculateTargets(this);
		
		while (stepper.getGameState() != GameState.Playing)
			yield return null;
		
		spellBeingCast.AreaEffectParticles(this);
		stepper.AddLogs(spellBeingCast.Cast(this));
		if(addedLog != string.Empty)
			stepper.AddLog(addedLog);

		// The cast lock is released no sooner than 1 s later, and only once the spell stops
		// processing.
		StartCoroutine(TimedReleaseCastLock(spellBeingCast));
		ResetSpellCastVars();
	}

	private IEnumerator TimedReleaseCastLock(Spell spell)
	{
		yield return new WaitForSeconds(1f);
		StartCoroutine(TryToReleaseCastLock(spell));
	}

	private IEnumerator TryToReleaseCastLock(Spell spell)
	{
		while(spell.StillProcessing())
			yield return null;

		activeObject.ReleaseCastLock();
	}

	/// <summary>
	/// The player uses the PlayerCasting stage; any other wizard uses Casting.
	/// </summary>
	public virtual void ForceCastingStage()
	{
		if(activeObject)
		{
			if(player)
				activeObject.setPending(StepStage.PlayerCasting);
			else activeObject.setPending(StepStage.Casting);
		}
	}




	/// <summary>
	/// Player targeting enters SelectingTarget, which holds FinishCastingSpell until a choice is
	/// made; an AI controller picks its target through SingleTarget instead.
	/// </summary>
	public virtual void SelectTarget(scriptSpellTargetingCollider.TargetingFunc callback)
	{
		if(player)
			stepper.setGameState(GameState.SelectingTarget);

		SpellTargetingCallback = callback;

		if(AI)
			AI.SingleTarget();
	}

	public virtual void AreaSelectTarget(scriptSpellTargetingCollider.TargetingFunc callback)
	{
		SpellTargetingCallback = callback;

		if(player)
			stepper.setGameState(GameState.SelectingTargetArea);

		if(AI)
		{
			// AI area targeting uses its own EnemySelectingTarget state while the AreaTarget
			// coroutine runs.
			stepper.setGameState(GameState.EnemySelectingTarget);
			StartCoroutine(AI.AreaTarget());
		}
	}

	public virtual void SelectSpellAsTarget(scriptSpellTargetingCollider.TargetingFunc callback)
	{
		if(player)
			stepper.setGameState(GameState.SelectingSpellAsTarget);

		SpellTargetingCallback = callback;
	}

	/// <summary>
	/// Returns the game state to Playing before invoking the stored callback, which lets
	/// FinishCastingSpell go on.
	/// </summary>
	public virtual void AfterSelectCallback(GameObject[] targets, Vector3[] positions)
	{
		stepper.setGameState(GameState.Playing);
		SpellTargetingCallback(targets, positions);
	}
	public virtual void AfterSelectCallback(GameObject[] targets, Vector3[] positions, Vector3 center)
	{
		spellTargetCenter = center;
		AfterSelectCallback(targets, positions);
	}

	public virtual Vector3 getSpellTargetCenter()
	{
		return spellTargetCenter;
	}




	public virtual GameObject[] ConeTarget()
	{
		return myCone.getTargets();
	}

	public virtual Vector3[] ConePositions()
	{
		return myCone.getPositions();
	}

	public virtual void ConeParticles(int index)
	{
		myCone.PlayParticles(index);
	}

	public virtual float GetConeParticleTime(int index)
	{
		return myCone.GetParticleTime(index);
	}

	public virtual GameObject[] TouchTarget()
	{
		return myTouch.getTargets();
	}

	public virtual Vector3 getTouchTargetPos()
	{
		// Only the first touch position is used.
		return myTouch.getPositions()[0];
	}




	/// <summary>
	/// Spawns a line collider 0.75 units ahead of the wizard, offset by the prefab's own position
	/// and facing the wizard's rotation. SpellTraveling holds FinishCastingSpell until the collider
	/// reports a hit.
	/// </summary>
	public virtual void LineTarget(Spell spell, scriptSpellTargetingCollider.TargetingFunc hitCallback)
	{
		stepper.setGameState(GameState.SpellTraveling);
		Transform boltCol = (Transform)Object.Instantiate(lineCollider, transform.position + 0.75f * transform.forward + lineCollider.position, transform.rotation);
			
		scriptLineCollider lc = boltCol.GetComponent<scriptLineCollider>();
		if(lc)
			lc.Init(spell.getEffect(), LineTargetCollide(hitCallback));
	}
	
	/// <summary>
	/// Wraps the hit callback so the game state returns to Playing before the hit is handled.
	/// </summary>
	private scriptSpellTargetingCollider.TargetingFunc LineTargetCollide(scriptSpellTargetingCollider.TargetingFunc hitCallback)
	{
		return delegate (GameObject[] targets, Vector3[] targetPoses)
		{
			stepper.setGameState(GameState.Playing);
			hitCallback(targets, targetPoses);
		};
	}

	/// <summary>
	/// Returns the list itself, so changes made by callers affect this wizard.
	/// </summary>
	public virtual List<Spell> getMemorizedSpells()
	{
		return memorizedSpells;
	}
	public virtual void setMemorizedSpells(List<Spell> spellList)
	{
		memorizedSpells = spellList;
	}

	/// <summary>
	/// Only Identifier, potion and PortalStone items are usable. Each takes one from its stack and
	/// casts its attached spell for free. If the cast is refused, the item is restored: when
	/// ReduceItemCount returned true, the held item is appended at the inventory's end; otherwise
	/// its count is raised again.
	/// </summary>
	public virtual bool UseItem(int index)
	{
		if(index >= inventory.Count)
			return false;

		switch(inventory[index].type)
		{
			case ItemType.Identifier:
			case ItemType.HealthPotion:
			case ItemType.EnergyPotion:
			case ItemType.PortalStone:
				InventoryItem hold = inventory[index];
				bool reduce = ReduceItemCount(index);
				if (CastSpell(hold.spell, false))
					return true;
				
				if(reduce)
					inventory.Add(hold);
				else
					IncreaseItemCount(index);
				break;
				
		}
		return false;
	}

	/// <summary>
	/// Keeps an equipped inventory spell pointing at the same item. Removing that slot falls back
	/// to memory slot 0; removing an earlier slot shifts the index down, so selected 3 with slot 1
	/// removed becomes 2.
	/// </summary>
	public override void RemoveFromInventory (int index)
	{
		base.RemoveFromInventory(index);
		if(!selectedSpellInMemory)
		{
			if(index == selectedSpellIndex) SelectDefaultSpell();
			if(index < selectedSpellIndex) selectedSpellIndex--;
		}
	}




	public virtual void ContinueFromMenu()
	{
		if(player)
			player.ContinueFromMenu();
	}

	/// <summary>
	/// Current energy shifts by the same amount as the maximum: max 100 with energy 40, set to 120,
	/// gives energy 60. No clamping is applied.
	/// </summary>
	public virtual void AdjustMaxEnergy(int newEnergy)
	{
		int dif = newEnergy - maxEnergy;
		maxEnergy = newEnergy;
		energy += dif;

		if(player)
		{
			player.UpdateMaxEnergy(maxEnergy);
			player.UpdateEnergy(energy);
		}
	}


	//adds energy. Returns amount of energy actually added.
	public virtual int AdjustEnergy(int addEnergy)
	{

		// Gains are capped by the room left below maxEnergy: energy 90 of 100 adding 20 adds 10.
		// The result is then floored at 0.
		addEnergy = Mathf.Min(addEnergy, maxEnergy - energy);
		energy += addEnergy;

		energy = Mathf.Max(0, energy);

		if(player)
			player.UpdateEnergy(energy);
		return addEnergy;
	}

	/// <summary>
	/// Also destroys the cone and touch collider objects this wizard holds.
	/// </summary>
	public override void Kill()
	{
		base.Kill();
		Destroy(myCone.gameObject);
		Destroy(myTouch.gameObject);
	}
}
