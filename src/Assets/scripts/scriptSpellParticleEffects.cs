/*
 * On Start, fills SpellEffect's particle data through its static PopulateSpellEffectParticles
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class scriptSpellParticleEffects : MonoBehaviour {
	public List<Transform> spellEffectsList;

	public virtual void Start() {
		SpellEffect.PopulateSpellEffectParticles();
	}

	public virtual void Main () {}
}
