/*
 * Keeps a character's health, name and timed conditions, and carries out its death. Awake sets
 * health to maxHealth, uses the object's tag as the name if none was set, and caches sibling
 * components and the scriptStepper of the scene object named "Stepper"; Start then registers
 * TickConditions once as the active object's conditions callback. Health changes go through
 * AdjustHealth, which clamps the change, passes the new value to a player controller if there is
 * one, and calls KillMe at zero. KillMe logs through the stepper, retags the object as a corpse,
 * drops its conditions and hands off to Kill.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class scriptCharacter : MonoBehaviour {

	public int maxHealth = 10;
	public AudioClip dieSound;

	/// <summary>
	/// AdjustHealth keeps this between 0 and maxHealth; setHealth and AdjustMaxHealth write it
	/// without clamping.
	/// </summary>
	protected int health;
	protected bool didInit;
	protected bool isDead;
	protected string characterName;
	protected List<Condition> conditions = new List<Condition>();
	protected scriptActiveObject activeObject;
	protected scriptStepper stepper;
	protected scriptAudioPitchShifter audioSrc;
	protected scriptPlayerController player;
	protected scriptCharacterController controller;

	public virtual void Awake()
	{
		health = maxHealth;
		// A name set before Awake is kept; otherwise the tag serves as the name.
		if(characterName == null)
			characterName = tag;

		activeObject = GetComponent<scriptActiveObject>();
		audioSrc = GetComponent<scriptAudioPitchShifter>();
		player = GetComponent<scriptPlayerController>();
		controller = GetComponent<scriptCharacterController>();

		GameObject gm = GameObject.Find("Stepper");
		if(gm)
			stepper = gm.GetComponent<scriptStepper>();
	}

	public virtual void Start()
	{
		// The flag makes the callback registration happen once even if Start runs again.
		if(!didInit)
		{
			didInit = true;
			if(activeObject)
				activeObject.setConditionsCallback(new CallableAction(TickConditions));
		}
	}

	public virtual void setName(string newName)
	{
		characterName = newName;
	}
	public virtual string getName()
	{
		return characterName;
	}
	public virtual string getNameProgressive()
	{
		// "You" takes "have" and every other name "has", so KillMe logs "You have been slain." or
		// "Kobold has been slain.".
		return getName() + ((getName() == "You") ? " have" : " has");
	}

	public virtual int getHealth()
	{
		return health;
	}
	public virtual void setHealth(int newHealth)
	{
		health = newHealth;

		if(player)
			player.UpdateHealth(health);
	}

	//adds health. Returns amount of health actually added.
	public virtual int AdjustHealth(int addHealth)
	{
		return AdjustHealth(addHealth, ElementalType.Physical);
	}
	public virtual int AdjustHealth(int addHealth, ElementalType type)
	{
		// A dead character takes no further change and reports 0 added.
		if(isDead)
			return 0;

		// The change is clamped to what fits: with health 4 and maxHealth 10, AdjustHealth(-7)
		// applies and returns -4, and AdjustHealth(9) applies and returns 6.
		addHealth = Mathf.Clamp(addHealth, -health, maxHealth - health);
		setHealth(health + addHealth);

		if(addHealth < 0 && activeObject)
			activeObject.GetHit();
		if(health <= 0)
			KillMe();

		return addHealth;
	}

	public virtual void AdjustMaxHealth(int newHealth)
	{
		int dif = newHealth - maxHealth;
		maxHealth = newHealth;
		// Health moves by the same amount as the maximum: max 10 to 12 with health 7 gives 9;
		// lowering the maximum can take health to 0 and kill.
		health += dif;
		if(health <= 0 && !isDead)
			KillMe();

		if(player)
		{
			player.UpdateMaxHealth(maxHealth);
			player.UpdateHealth(health);
		}
	}

	public virtual void KillMe()
	{
		stepper.AddLog("<color=#ff5555ff>" + getNameProgressive() + " been slain.</color>");
		isDead = true;
		// Layer 0 is Unity's Default layer.
		transform.tag = "Corpse";
		transform.gameObject.layer = 0;

		Transform aQuad = transform.Find("mmQuad");
		if(aQuad)
			Destroy(aQuad.gameObject);

		// Clearing here lets TickConditions stop once a tick has killed the character.
		conditions.Clear();

		if(dieSound && audioSrc)
			audioSrc.Play(dieSound);

		Kill();
	}

	public virtual void Kill()
	{
		// A character controller takes precedence; its Kill also kills the active object and
		// disables the controller.
		if(controller)
			controller.Kill();
		else if(activeObject)
			activeObject.Kill();
	}

	public virtual void AddCondition(Condition condition)
	{
		conditions.Add(condition);
	}

	public virtual int IndexOfCondition(string conditionName)
	{
		// Gives -1 when no condition has that name.
		return conditions.FindIndex(delegate(Condition c){ return c.getName() == conditionName; });
	}

	//removes the conditions that are not stronger than the purification. Returns whether all were removed.
	public virtual bool PurifyConditions(int strength)
	{
		// For example, with strengths 2 and 5, PurifyConditions(3) removes the first, keeps the
		// second and returns false.
		conditions.RemoveAll(delegate(Condition c){ return c.getStrength() <= strength; });
		return conditions.Count == 0;
	}

	private void TickConditions()
	{
		// Walks a copy, so removing an expired condition does not change the list being
		// enumerated.
		foreach(Condition condition in conditions.ToArray())
		{
			stepper.AddLog(condition.Tick(this));
			// A tick can kill the character; KillMe has then cleared the list, and no further
			// condition is ticked.
			if(isDead)
				break;
			if(condition.isExpired())
			{
				conditions.Remove(condition);
				stepper.AddLog(condition.ReportExpiry());
			}
		}
	}
}
