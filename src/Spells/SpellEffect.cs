/*
 * Provides the default spell effect, which plays the effect's particle, calls the completion
 * callback at once and returns a log line. PopulateSpellEffectParticles loads the particle prefabs
 * once from the Stepper object and must run before any particle call. Each effect finds its prefab
 * at the index its type has in Spell.SpellTypes, and subclasses override Affect and TargetsEmpty.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpellEffect
{
 public virtual string NAME() { return "Spell"; }
 
 private static List<Transform> SpellEffectParticles;
 protected static GameObject stepper;
 public static void PopulateSpellEffectParticles()
 {
  stepper = GameObject.Find("Stepper");
  if(stepper)
  {
   var particles = stepper.GetComponent<scriptSpellParticleEffects>();
   if(particles && particles.spellEffectsList != null)
    SpellEffectParticles = new List<Transform>(particles.spellEffectsList);
  }
 }
 
 public virtual string Affect(int strength, GameObject target, Boo.Lang.ICallable cbFunc, int duration)
 {
  PlayParticleEffect(target.transform);
  // Spell.Cast waits for this call to lower its pending count, so each Affect call has to invoke
  // cbFunc once.
  cbFunc.Call(new object[0]);
  return "Pew pew! "+target.transform.tag+" is dead!";
 }
 
 public virtual string Affect(int strength, Vector3 targetPos, Boo.Lang.ICallable cbFunc, int duration)
 {
  PlayParticleEffectAt(targetPos);
  cbFunc.Call(new object[0]);
  return "A thing has been done.";
 }
 
 protected virtual void PlayParticleEffect(Transform owner) { PlayParticleEffect(owner, true); }
 /// <summary>
 /// If the target has a child named ParticleEffectAnchor, the effect spawns there; when anchored,
 /// it is parented to that child so it follows it.
 /// </summary>
 protected virtual void PlayParticleEffect(Transform owner, bool anchored)
 {
  var tempOwner = owner.Find("ParticleEffectAnchor");
  if(tempOwner)
   owner = tempOwner;
  var newEffect = PlayParticleEffectAt(owner.position);
  if(anchored && newEffect)
   newEffect.transform.parent = owner;
 }
 
 public virtual Transform PlayParticleEffectAt(Vector3 position) // not either/or so can control effect's target vs. particle system's offset
 {
  var index = 0;
  // An effect type missing from the table gets an index equal to the table length and gets no
  // particle unless the list is longer; the prefab's own position is added as an offset.
  for(;index < Spell.SpellTypes().Length && Spell.SpellTypes()[index].GetType() != this.GetType();index++){}
  if(index >= SpellEffectParticles.Count)
   return null;
  else
   return UnityEngine.Object.Instantiate(SpellEffectParticles[index], position+SpellEffectParticles[index].position, SpellEffectParticles[index].rotation) as Transform;
 }
 
 public virtual float GetParticleTime()
 {
  var index = 0;
  for(;index < Spell.SpellTypes().Length && Spell.SpellTypes()[index].GetType() != this.GetType();index++){}
  if(index < SpellEffectParticles.Count) {
   var particlesScript = SpellEffectParticles[index].GetComponent<ParticleSystem>();
   // The effect lasts for the particle system's duration plus the start lifetime of its last
   // particles.
   return particlesScript.duration + particlesScript.startLifetime;
  } else
   return 0;
 }
 
 /// <summary>
 /// Returning true makes Spell.Cast also apply the effect at each stored target position.
 /// </summary>
 public virtual bool TargetsEmpty()
 {
  return false;
 }
}
