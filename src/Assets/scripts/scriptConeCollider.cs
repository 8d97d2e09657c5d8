/*
 * Lists the whole-number tiles of a cone in front of the object and gathers what stands on them.
 * getPositions steps getDepth() rows out along forward, each row getWidth(dist) tiles across
 * right, rounding x and z and setting y to 0. getTargets probes a 0.25 sphere at each tile and
 * adds Player, Enemy, Wall and Destructable objects to the base class's targets, skipping any
 * already listed.
 */
using UnityEngine;
using System.Collections.Generic;

//the Spray cone ahead of the caster: widening rows of tiles, getDepth() rows deep
[System.Serializable]
public class scriptConeCollider : scriptSpellTargetingCollider {
	public Transform[] spellEffects;

	public static int getDepth() {
		return 3;
	}

	public static int getWidth(int dist) {
		return 2 * dist - 1;
	}

	public override Vector3[] getPositions() {
		List<Vector3> positions = new List<Vector3>();
		for(int dist = 1; dist <= getDepth(); dist++) {
			// With depth 3 the rows are 1, 3 and 5 tiles wide; for row 3, side runs from -2 to 2,
			// so the cone covers 9 tiles.
			for(int side = -getWidth(dist) / 2; side <= getWidth(dist) / 2; side++) {
				Vector3 pos = transform.position + dist * transform.forward + side * transform.right;
				positions.Add(new Vector3(Mathf.RoundToInt(pos.x), 0, Mathf.RoundToInt(pos.z)));
			}
		}
		return positions.ToArray();
	}

	public override GameObject[] getTargets() {
		List<GameObject> targets = new List<GameObject>(base.getTargets());
		foreach(Vector3 pos in getPositions()) {
			foreach(Collider other in Physics.OverlapSphere(pos, 0.25f)) {
				if(!targets.Contains(other.gameObject) &&
					(other.tag == "Player" || other.tag == "Enemy" || other.tag == "Wall" || other.tag == "Destructable"))
					targets.Add(other.gameObject);
			}
		}
		return targets.ToArray();
	}

	public virtual void PlayParticles(int index) {
		if(index < spellEffects.Length)
			Instantiate(spellEffects[index], transform.position + spellEffects[index].position, transform.rotation);
	}

	public virtual float GetParticleTime(int index) {
		if(index >= spellEffects.Length)
			return 0;
		ParticleSystem particles = spellEffects[index].GetComponent<ParticleSystem>();
		return particles.duration + particles.startLifetime;
	}
}
