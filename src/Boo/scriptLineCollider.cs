/*
 * Moves a spell-targeting projectile forward each physics step until getTarget returns an object
 * or the base class reports out of bounds, then reports hit or miss through the callback stored by
 * Init. After ending, it stops its particle effect and destroys its own GameObject once no
 * particles remain, or at once if it has none.
 */
using System;
using UnityEngine;


[Serializable]
public class scriptLineCollider : scriptSpellTargetingCollider
{
	public Transform[] spellEffects;

	private TargetingFunc hitCallback;

	private bool ended;

	private ParticleSystem theParticles;

	public scriptLineCollider()
	{
	}

	public virtual void Init(Type spellEffect, TargetingFunc cbFunc)
	{
		SpellEffect[] spellTypes;
		int index;
		spellTypes = Spell.SpellTypes();
		index = 0;
		// spellEffects is indexed in the same order as Spell.SpellTypes(); if no type matches, no
		// effect is spawned but the callback is still stored.
		while (index < spellTypes.Length && !object.Equals(spellTypes[index].GetType(), spellEffect))
		{
			index++;
		}
		if (index < spellTypes.Length)
		{
			Transform effect;
			effect = (Transform)UnityEngine.Object.Instantiate(spellEffects[index], spellEffects[index].position, spellEffects[index].rotation);
			effect.SetParent(this.transform, false);
			theParticles = effect.GetComponent<ParticleSystem>();
			if (theParticles)
			{
				theParticles.Clear();
				theParticles.Simulate(0.0001f, false, true);
				theParticles.Play();
			}
		}
		hitCallback = cbFunc;
	}

	public virtual void FixedUpdate()
	{
		if (!ended)
		{
			// Travels 15 units per second along its facing; inside FixedUpdate, Time.deltaTime is
			// the fixed step.
			transform.position += 15f * transform.forward * Time.deltaTime;
			GameObject target;
			target = getTarget();
			if (target)
			{
				// Ending first keeps later steps from reporting a second hit.
				this.EndMe();
				// The reported point is one unit short of the target along the travel direction.
				hitCallback(new GameObject[1]
				{
					target
				}, new Vector3[1]
				{
					target.transform.position - transform.forward
				});
			}
		}
		else if (theParticles)
		{
			if (theParticles.particleCount == 0)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void EndMe()
	{
		ended = true;
		if (theParticles)
		{
			theParticles.Stop();
		}
	}

	protected override void OutOfBounds()
	{
		this.EndMe();
		// A miss reports no targets, plus the position rounded to whole x and z on the ground
		// plane, stepped one unit back along the travel direction.
		hitCallback(new GameObject[0], new Vector3[1]
		{
			new Vector3(Mathf.Round(this.transform.position.x), 0f, Mathf.Round(this.transform.position.z)) - this.transform.forward
		});
	}
}
