/*
 * Builds, prices, names and casts spells from five parts: an effect taken from a shared effect
 * table, a strength, a delivery mode, an attribute bit mask and a duration. The New overloads
 * choose these parts at random or to fit a point budget, and every overload ends in the
 * constructor. The constructor clamps and filters the parts, generates the name, prices the spell
 * with EvaluateSpell and registers the name in the static identified table. Casting takes two
 * steps: CalculateTargets fills targets and targetPoses, sometimes later through a caster
 * callback, and then Cast applies the effect. Cast counts pending effects in stillCasting, and
 * each FinishEffect callback lowers that count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Random = UnityEngine.Random;

[Serializable]
public class Spell
{
 private string name;
 private string customName;
 private SpellEffect effect;
 private int effectIndex;
 private int strength;
 private SpellTarget targeting;
 private GameObject[] targets;
 private Vector3[] targetPoses;
 /// <summary>
 /// Bit mask of SpellAttribute flags, already reduced to the flags this effect and delivery allow.
 /// </summary>
 private int attributes;
 private int duration;
 /// <summary>
 /// Number of effect or knockback callbacks still pending since the last Cast; StillProcessing
 /// reports whether it is above zero.
 /// </summary>
 private int stillCasting;
 private string[] useTerminology = new string[] {"cast", "casts"};
 private float pointValue;
 /// <summary>
 /// The last four entries of SpellTypes are kept out of the random pools in New() and New(float),
 /// so only indices 0 to 11 are drawn there.
 /// </summary>
 private static int numReservedSpellTypes = 4;
 
 public Spell(int effectNum, int stren, SpellTarget targetingNum, int attr, int dur)
 {
  var types = SpellTypes();
  customName = String.Empty;
  effectIndex = effectNum;
  effect = types[effectIndex];
  // A wall-building spell cannot target Self, so it becomes Touch; this happens before the
  // attribute filter so the mask is checked against the final delivery.
  if(effect.GetType() == typeof(SpellBuildWall) && targetingNum == SpellTarget.Self)
   targeting = SpellTarget.Touch;
  else
   targeting = targetingNum;
  strength = ClampStrength(stren);
  attributes = attr & ValidAttributesFor(effectIndex, targeting);
  // Effects whose price does not scale with duration are fixed at 1, so duration cannot change
  // their name or point value.
  if(CanHaveDuration(effect))
   duration = dur;
  else
   duration = 1;
  // The name must exist before InitIdentified, because the identified table is keyed by it.
  GenerateName();
  targets = new GameObject[0];
  targetPoses = new Vector3[0];
  pointValue = EvaluateSpell(effect, strength, targeting, attributes, duration);
  InitIdentified();
 }
 
 /// <summary>
 /// The table is created once and shared; effectNum everywhere is an index into it, and SpellEffect
 /// finds its particle prefab by the same index, so the order of entries matters.
 /// </summary>
 public static SpellEffect[] SpellTypes()
 {
  if(allTypes == null)
   allTypes = new SpellEffect[] {
   new SpellFire(), new SpellIce(), new SpellEarth(), new SpellLightning(), new SpellPoison(), new SpellPhysical(), new SpellHeal(), new SpellRegeneration(),
   new SpellTeleport(), new SpellFatigue(), new SpellBuildWall(), new SpellPurify(), new SpellIdentify(), new SpellReturn(), new SpellRestoreEnergy(), new SpellMelee()};
  return allTypes;
 }
 private static SpellEffect[] allTypes;
 
 /// <summary>
 /// The sum of the enum values equals the mask of all flags when each value is a distinct bit, as
 /// the masking code here treats them.
 /// </summary>
 public static int AllAttributes()
 {
  var attr = 0;
  foreach(var val in Enum.GetValues(typeof(SpellAttribute)))
   attr += (int)val;
  return attr;
 }
 
 public static Spell New(bool starter)
 {
  // Starter spells use the first four effects and delivery values from 4 upward, and are capped
  // near 6 points. For example, Fire (2) with a delivery worth 1.4 costs 2.8 at strength 1;
  // strength 2 would cost 2.8 × 2.378 = 6.66, which is not below 6, so strength stays 1.
  if(starter) {
   var types = SpellTypes();
   var rand = Random.Range(0, 4);
   var targeting = (SpellTarget)Random.Range(4, Enum.GetValues(typeof(SpellTarget)).Length);
   var attrs = RandomAttributesFor(rand, targeting);
   // An int Random.Range excludes its upper bound, so the +1 lets the maximum duration be drawn.
   var dur = Random.Range(1, MaximizeDuration(EvaluateSpell(types[rand], 1, targeting, attrs, 1), 6, types[rand]) + 1);
   var stren = Mathf.Clamp(MaximizeStrength(EvaluateSpell(types[rand], 1, targeting, attrs, dur), 6), 1, 3);
   return New(rand, stren, targeting, attrs, dur);
  } else
   return New();
 }
 
 public static Spell New()
 {
  var types = SpellTypes();
  var rand = Random.Range(0, types.Length - numReservedSpellTypes);
  return New(rand);
 }
 
 public static Spell New(float pointVal)
 { // "reverse" way to randomly build a spell based on a point value
  var types = SpellTypes();
  int rand;
  int stren = 1;
  SpellTarget targeting = SpellTarget.Self;
  int attrs = 0;
  int dur = 1;
  
  // Effects are drawn without replacement until one fits the budget at minimum settings; when the
  // pool runs out, the last one drawn is kept.
  var possibleRands = new List<int>();
  for(var i = 0; i < types.Length - numReservedSpellTypes; i++)
   possibleRands.Add(i);
  while(true) {
   var popIndex = Random.Range(0, possibleRands.Count);
   rand = possibleRands[popIndex];
   possibleRands.RemoveAt(popIndex);
   if(possibleRands.Count <= 0 || EvaluateSpell(types[rand], stren, targeting, attrs, dur) <= pointVal)
    break;
  }
  // If even the last candidate is over budget, effect 0 is returned at minimum settings, whatever
  // its price.
  if(EvaluateSpell(types[rand], stren, targeting, attrs, dur) > pointVal)
   return New(0, stren, targeting, attrs, dur);
  
  var possibleTargeting = new List<SpellTarget>((SpellTarget[])Enum.GetValues(typeof(SpellTarget)));
  while(true) {
   // Starting at 1 means the first SpellTarget value is never chosen here; each rejected delivery
   // is removed from the list before the next draw.
   var popIndex = Random.Range(1, possibleTargeting.Count);
   targeting = possibleTargeting[popIndex];
   possibleTargeting.RemoveAt(popIndex);
   if(EvaluateSpell(types[rand], stren, targeting, attrs, dur) <= pointVal)
    break;
  }
  // Attribute masks are redrawn until the price still fits the budget.
  while(true) {
   attrs = RandomAttributesFor(rand, targeting);
   if(EvaluateSpell(types[rand], stren, targeting, attrs, dur) <= pointVal)
    break;
  }
  // Duration is drawn up to the budget, and then strength is maximized for that duration. For
  // example, Poison (0.67) with a delivery worth 1 and budget 4 allows durations up to 5 (5 × 0.67
  // = 3.35). If duration 2 is drawn, the price at strength 1 is 1.34; strength 2 gives 1.34 ×
  // 2.378 = 3.19 < 4, so strength becomes 2.
  dur = Random.Range(1, MaximizeDuration(EvaluateSpell(types[rand], stren, targeting, attrs, 1), pointVal, types[rand]) + 1);
  stren = Mathf.Clamp(MaximizeStrength(EvaluateSpell(types[rand], 1, targeting, attrs, dur), pointVal), 1, 9);
  
  return New(rand, stren, targeting, attrs, dur);
 }
 
 public static Spell New(int effectNum)
 {
  var stren = Random.Range(1, 10);
  // Delivery starts at enum value 1, and strength and duration are drawn from 1 to 9.
  var targeting = (SpellTarget)Random.Range(1, Enum.GetValues(typeof(SpellTarget)).Length);
  var dur = Random.Range(1, 10);
  var attrs = RandomAttributesFor(effectNum, targeting);
  return New(effectNum, stren, targeting, attrs, dur);
 }
 
 public static Spell New(int effectNum, int stren, SpellTarget targetingNum)
 {
  return New(effectNum, stren, targetingNum, 0, 1);
 }
 
 public static Spell New(int effectNum, int stren, SpellTarget targetingNum, int attr, int dur)
 {
  return new Spell(effectNum, stren, targetingNum, attr, dur);
 }
 
 /// <summary>
 /// Compares effectIndex, not the effect type, and all five values must match.
 /// </summary>
 public virtual bool Equals(int effectNum, int stren, SpellTarget targetingNum, int attr, int dur)
 {
  var isEqual = effectIndex == effectNum;
  if(isEqual)
   isEqual = strength == stren;
  if(isEqual)
   isEqual = targeting == targetingNum;
  if(isEqual)
   isEqual = attributes == attr;
  if(isEqual)
   isEqual = duration == dur;
  return isEqual;
 }

 private void GenerateName()
 {
  name = SpellLanguage.GetName(effect, strength, targeting, attributes, duration);
 }
 
 /// <summary>
 /// Name precedence: this instance's exclusive name, then a name the player gave to all spells with
 /// this generated name, then the generated name.
 /// </summary>
 public virtual string getName()
 {
  if(customName != String.Empty)
   return customName;
  else if(identified[name][SpellComponent.Name] != String.Empty)
   return identified[name][SpellComponent.Name];
  else
   return name;
 }
 
 /// <summary>
 /// Writes to the shared table, so every spell with the same generated name shows the new name;
 /// setExclusiveName renames only this instance.
 /// </summary>
 public virtual void setName(string newName)
 {
  identified[name][SpellComponent.Name] = newName;
 }
 
 public virtual string getKey()
 {
  return name;
 }
 
 public virtual void setExclusiveName(string newName)
 {
  customName = newName;
 }
 
 public virtual bool isSpecialCase()
 {
  return customName != String.Empty;
 }
 
 public virtual float getPointValue()
 {
  return pointValue;
 }
 
 /// <summary>
 /// Costs round the point value up; a spell worth 2.8 costs 3 energy and 14 ether.
 /// </summary>
 public virtual int getEnergyCost()
 {
  return Mathf.CeilToInt(pointValue);
 }
 
 public virtual int getEtherCost()
 {
  return Mathf.CeilToInt(pointValue * 5);
 }
 
 public virtual Type getEffect()
 {
  return effect.GetType();
 }
 
 /// <summary>
 /// True if any bit of attr is set in this spell's mask.
 /// </summary>
 public virtual bool hasAttribute(SpellAttribute attr)
 {
  return (attributes & (int)attr) > 0;
 }
 
 public virtual void setUseTerminology(string secondPerson, string thirdPerson)
 {
  useTerminology = new string[] {secondPerson, thirdPerson};
 }
 
 public static Dictionary<string, Dictionary<SpellComponent, string>> identified;
 /// <summary>
 /// Keeps an existing entry, so what was learned about a name survives when new instances are made;
 /// a new name gets every component set to empty.
 /// </summary>
 public virtual void InitIdentified()
 {
  if(identified == null)
   identified = new Dictionary<string, Dictionary<SpellComponent, string>>();
  if(identified.ContainsKey(name))
   return;
  identified[name] = new Dictionary<SpellComponent, string>();
  foreach(SpellComponent val in Enum.GetValues(typeof(SpellComponent)))
   identified[name][val] = String.Empty;
 }
 
 public virtual string getDescription()
 {
  // Unknown components show "?", except Name, which is left out while it is unknown. The regex
  // puts a space before each inner capital, so "AffectsWalls" becomes "Affects Walls".
  var descrip = "Ancient Name: "+name+"\n";
  foreach(SpellComponent comp in Enum.GetValues(typeof(SpellComponent))){
   if(identified[name][comp] != String.Empty)
    descrip += Regex.Replace(Enum.GetName(typeof(SpellComponent), comp), "(\\B[A-Z])", " $1")+": "+identified[name][comp]+"\n";
   else if(comp != SpellComponent.Name)
    descrip += Regex.Replace(Enum.GetName(typeof(SpellComponent), comp), "(\\B[A-Z])", " $1")+": ?\n";
  }
  return descrip;
 }
 
 public virtual bool StillProcessing()
 {
  return stillCasting > 0;
 }
 
 /// <summary>
 /// Also passed as a callback to the caster. Targets tagged Wall are dropped unless the spell has
 /// AffectsWalls, while the positions are stored as given.
 /// </summary>
 public virtual void setTargets(GameObject[] targs, Vector3[] poses)
 {
  var actualTargs = new List<GameObject>();
  foreach(var targ in targs)
   if(targ.transform.tag != "Wall" || hasAttribute(SpellAttribute.AffectsWalls))
    actualTargs.Add(targ);
  targets = actualTargs.ToArray();
  targetPoses = poses;
 }
 
 public virtual void CalculateTargets(scriptWizard caster)
 {
  // Self, Spray and Touch fill targets at once; Missile, Select, Area and Spell hand setTargets to
  // the caster, which calls it later, so Cast must wait until then.
  switch(targeting)
  {
   case SpellTarget.Self:
    setTargets(new GameObject[] {caster.gameObject}, new Vector3[] {caster.transform.position});
    break;
   case SpellTarget.Spray:
    setTargets(caster.ConeTarget(), caster.ConePositions());
    break;
   case SpellTarget.Touch:
    setTargets(caster.TouchTarget(), new Vector3[] {caster.getTouchTargetPos()});
    break;
   case SpellTarget.Missile:
    caster.LineTarget(this, setTargets);
    break;
   case SpellTarget.Select:
    caster.SelectTarget(setTargets);
    break;
   case SpellTarget.Area:
    caster.AreaSelectTarget(setTargets);
    break;
   case SpellTarget.Spell:
    caster.SelectSpellAsTarget(setTargets);
    break;
  }
 }
 
 public virtual List<string> Cast(scriptWizard caster)
 {
  var missedCast = true;
  // The count starts at one per target, and each target settles it through its effect callback or
  // the miss branch. Knockback adds one more, which its own callback removes, and TargetsEmpty
  // effects add one per position.
  stillCasting = targets.Length;
  // The second-person verb is used when the caster's name is "You".
  var sentences = new List<string>(new string[] {caster.getName()+" "+(caster.getName() == "You" ? useTerminology[0] : useTerminology[1])+" <color=#cc88ffff>"+getName()+".</color>"});
  foreach(var target in targets)
  {
   // Destroyed Unity objects test false; such targets are counted as finished at once and do not
   // stop the cast from counting as a miss.
   if(target)
   {
    missedCast = false;
    if(hasAttribute(SpellAttribute.Knockback)) {
     stillCasting++;
     var casterPos = targeting == SpellTarget.Area ? caster.getSpellTargetCenter() : caster.transform.position;
     KnockbackTarget(casterPos, target, new CallableAction(FinishEffect));
    }
    var sentence = effect.Affect(strength, target, new CallableAction(FinishEffect), duration);
    // Targets carrying scriptDontLog still take the effect, but their sentence is not logged.
    if(!String.IsNullOrEmpty(sentence) && sentence != String.Empty && target.GetComponent<scriptDontLog>() == null)
     sentences.Add(sentence);
   } else
   {
    FinishEffect();
   }
  }
  // Only effects whose TargetsEmpty returns true act on the stored positions; the base class
  // returns false.
  if(effect.TargetsEmpty()) { stillCasting += targetPoses.Length;
   foreach(var targetPos in targetPoses) {
    missedCast = false;
    var sentence = effect.Affect(strength, targetPos, new CallableAction(FinishEffect), duration);
    if(!String.IsNullOrEmpty(sentence) && sentence != String.Empty)
     sentences.Add(sentence);
   }
  }
  // The cast counts as a miss only when no live target and no position was affected.
  if(missedCast)
   sentences.Add(MissCast(caster));
  return sentences;
 }
 
 private string MissCast(scriptWizard caster)
 {
  switch(targeting)
  {
   case SpellTarget.Touch:
    effect.PlayParticleEffectAt(caster.getTouchTargetPos()); // want the waving/attacking effect
    break;
  }
  return "No targets were hit.";
 }
  
 private void FinishEffect()
 {
  stillCasting--;
 }
 
 /// <summary>
 /// Pushes the target one step along the dominant horizontal axis of its offset from casterPos, for
 /// example (3,0,-1) becomes (1,0,0). Ties are broken at random, and a zero offset pushes it
 /// backward from its own facing. The callback is passed on to Knockback.
 /// </summary>
 private void KnockbackTarget(Vector3 casterPos, GameObject target, Boo.Lang.ICallable cbFunc)
 {
  var knockDir = target.transform.position - casterPos;
  if(knockDir == Vector3.zero)
   knockDir = -target.transform.forward;
  else if(Mathf.Abs(knockDir.x) > Mathf.Abs(knockDir.z) || (Mathf.Abs(knockDir.x) == Mathf.Abs(knockDir.z) && Random.Range(0, 2) == 0))
   knockDir = Vector3.Scale(knockDir, Vector3.right).normalized;
  else
   knockDir = Vector3.Scale(knockDir, Vector3.forward).normalized;
  var objScript = target.GetComponent<scriptActiveObject>();
  if(objScript)
   objScript.Knockback(knockDir, cbFunc);
 }
  
 public virtual void AreaEffectParticles(scriptWizard caster)
 {
  switch(targeting)
  {
   case SpellTarget.Spray:
    caster.ConeParticles(effectIndex);
    break;
  }
 }
 
 public virtual float GetParticleTime(scriptWizard caster)
 {
  float time;
  switch(targeting)
  {
   case SpellTarget.Spray:
    // Spray waits for the longer of the effect's particles and the cone's particles.
    time = Mathf.Max(effect.GetParticleTime(), caster.GetConeParticleTime(effectIndex));
    break;
   default:
    time = effect.GetParticleTime();
    break;
  }
  return time;
 }
 
 /// <summary>
 /// wannaHit is an offset from the caster. Self hits only the zero offset, and Select and Area hit
 /// anything within targeting range. Touch hits offsets of length exactly 1, Missile hits nonzero
 /// offsets on the caster's row or column, and Spell delivery never hits.
 /// </summary>
 public virtual bool CanHit(Vector3 wannaHit)
 {
  bool canHit;
  switch(targeting)
  {
   case SpellTarget.Self:
    canHit = wannaHit == Vector3.zero;
    break;
   case SpellTarget.Spray:
    // Spray uses the larger axis distance as depth and the smaller as lateral offset. For (2,0,1),
    // depth 2 must not exceed the cone depth and 1 must not exceed half the cone width at depth 2.
    var dist = Mathf.RoundToInt(Mathf.Max(Mathf.Abs(wannaHit.x), Mathf.Abs(wannaHit.z)));
    if(dist > scriptConeCollider.getDepth())
     canHit = false;
    else if(wannaHit == Vector3.zero)
     canHit = false;
    else if(Mathf.RoundToInt(Mathf.Min(Mathf.Abs(wannaHit.x), Mathf.Abs(wannaHit.z))) > scriptConeCollider.getWidth(dist)/2)
     canHit = false;
    else
     canHit = true;
    break;
   case SpellTarget.Select:
   case SpellTarget.Area:
    if(wannaHit.magnitude > scriptTargetingReticle.targetingRange)
     canHit = false;
    else
     canHit = true;
    break;
   case SpellTarget.Touch:
    canHit = wannaHit.magnitude == 1;
    break;
   case SpellTarget.Missile:
    canHit = Mathf.RoundToInt(wannaHit.x) == 0;
    if(!canHit)
     canHit = Mathf.RoundToInt(wannaHit.z) == 0;
    if(canHit)
     canHit = wannaHit != Vector3.zero;
    break;
   default:
    canHit = false;
    break;
  }
  return canHit;
 }
 
 public virtual void Identify()
 {
  var parts = new List<SpellComponent>((SpellComponent[])Enum.GetValues(typeof(SpellComponent)));
  // Name is set only by the player, so identifying reveals every other component.
  parts.Remove(SpellComponent.Name);
  foreach(var part in parts) {
   string idStr = null;
   switch(part)
   {
    case SpellComponent.Effect:
     // Drops the first five characters of the type name, so SpellFire becomes "Fire".
     idStr = effect.GetType().ToString().Substring(5);
     break;
    case SpellComponent.Strength:
     // Strength 1–3 gives Weak, 4–6 Average and 7–9 Strong; this indexing relies on strength being
     // clamped to 1–9.
     idStr = new string[] {"Weak", "Average", "Strong"}[(strength-1)/3];
     break;
    case SpellComponent.Delivery:
     idStr = Regex.Replace(Enum.GetName(typeof(SpellTarget), targeting), "(\\B[A-Z])", " $1");
     break;
    case SpellComponent.Duration:
     if(CanHaveDuration(effect))
      idStr = DurationTier();
     else
      idStr = "N/A";
     break;
    case SpellComponent.Attributes:
     idStr = AttributesToString();
     break;
   }
   Identify(part, idStr);
  }
 }
 
 public virtual void Identify(SpellComponent component, string idStr)
 {
  identified[name][component] = idStr;
 }
 
 /// <summary>
 /// Lets a spell be identified by its name alone; the name must already be registered by
 /// InitIdentified, or the dictionary indexer throws.
 /// </summary>
 public static void Identify(string spellName, SpellComponent component, string idStr)
 {
  identified[spellName][component] = idStr;
 }
 
 /// <summary>
 /// Buckets the duration for display, for example 5 shows as "4-7".
 /// </summary>
 private string DurationTier()
 {
  if(duration <= 1)
   return "1";
  else if(duration <= 3)
   return "2-3";
  else if(duration <= 7)
   return "4-7";
  else if(duration <= 15)
   return "8-15";
  else if(duration <= 50)
   return "16-50";
  else
   return "Long";
 }
 
 private int ClampStrength(int stren)
 {
  if(effect.GetType() == typeof(SpellBuildWall))
   return 1;
  else
   return Mathf.Clamp(stren, 1, 9);
 }
 
 private string AttributesToString()
 {
  var attrs = new List<string>();
  foreach(var val in new List<SpellAttribute>((SpellAttribute[])Enum.GetValues(typeof(SpellAttribute))))
   if(hasAttribute(val))
    attrs.Add(Regex.Replace(val.ToString(), "(\\B[A-Z])", " $1"));
  var attrStr = String.Join(", ", attrs.ToArray());
  return attrStr == String.Empty ? "None" : attrStr;
 }
 
 /// <summary>
 /// AffectsWalls is always kept by the second mask, while other flags must survive two independent
 /// random masks, which makes them rarer.
 /// </summary>
 private static int RandomAttributesFor(int effectIndex, SpellTarget targeting)
 {
  return Random.Range(0, AllAttributes()+1) & ValidAttributesFor(effectIndex, targeting) & AttributeDifficultizer();
 }
 
 /// <summary>
 /// Fatigue and Self delivery lose AffectsWalls, Teleport loses Knockback, and wall building allows
 /// no attributes.
 /// </summary>
 private static int ValidAttributesFor(int effectIndex, SpellTarget targeting)
 {
  var attrs = AllAttributes();
  var effectType = SpellTypes()[effectIndex].GetType();
  if(effectType == typeof(SpellFatigue))
   attrs &= ~(int)SpellAttribute.AffectsWalls;
  else if(effectType == typeof(SpellTeleport))
   attrs &= ~(int)SpellAttribute.Knockback;
  else if(effectType == typeof(SpellBuildWall))
   attrs = 0;
  
  switch(targeting)
  {
   case SpellTarget.Self:
    attrs &= ~(int)SpellAttribute.AffectsWalls;
    break;
  }
  return attrs;
 }
 
 private static int AttributeDifficultizer()
 {
  return Random.Range(0, AllAttributes()+1) | (int)SpellAttribute.AffectsWalls; // make sure it has AffectsWalls, since adding attributes makes the spell harder
 }
 
 /// <summary>
 /// Effects given 0 make the whole product 0, so they cost nothing and always pass budget checks.
 /// </summary>
 private static float EvaluateEffect(SpellEffect se)
 {
  var type = se.GetType();
  if(type == typeof(SpellFire) || type == typeof(SpellIce) || type == typeof(SpellEarth) ||
     type == typeof(SpellLightning) || type == typeof(SpellHeal) || type == typeof(SpellPhysical))
   return 2;
  else if(type == typeof(SpellPoison) || type == typeof(SpellRegeneration))
   return 0.67f;
  else if(type == typeof(SpellTeleport) || type == typeof(SpellBuildWall))
   return 4;
  else if(type == typeof(SpellFatigue) || type == typeof(SpellPurify))
   return 1.5f;
  else
   return 0; // unsure how to evaluate, returns no points
 }
 
 private static float EvaluateStrength(int str)
 {
  return Mathf.Pow(str, 1.25f);
 }
 
 private static float EvaluateDelivery(SpellTarget tar)
 {
  switch(tar)
  {
   case SpellTarget.Spray:
    return 1.4f;
   case SpellTarget.Area:
    return 1.5f;
   case SpellTarget.Missile:
    return 1.3f;
   case SpellTarget.Touch:
    return 1.1f;
   case SpellTarget.Select:
    return 1.5f;
   case SpellTarget.Self:
    return 1;
   default:
    return 0; // unsure how to evaluate, returns no points
  }
 }
 
 private static float EvaluateAttributes(int attr)
 {
  float val = 1;
  if((attr & (int)SpellAttribute.AffectsWalls) != 0)
   val *= 1.1f;
  if((attr & (int)SpellAttribute.Knockback) != 0)
   val *= 1.5f;
  return val;
 }
 
 /// <summary>
 /// Only Poison and Regeneration scale with duration, and they scale linearly.
 /// </summary>
 private static float EvaluateDuration(SpellEffect se, int dur)
 {
  var type = se.GetType();
  if(type == typeof(SpellPoison) || type == typeof(SpellRegeneration))
   return dur;
  else
   return 1;
 }
 
 /// <summary>
 /// The price is a product of factors. Fire at strength 3 by Missile with Knockback costs 2 × 3.948
 /// × 1.3 × 1.5 = 15.4.
 /// </summary>
 private static float EvaluateSpell(SpellEffect se, int str, SpellTarget tar, int attr, int dur)
 {
  return EvaluateEffect(se) * EvaluateStrength(str) * EvaluateDelivery(tar) * EvaluateAttributes(attr) * EvaluateDuration(se, dur);
 }
 
 /// <summary>
 /// Returns the largest strength whose price stays strictly below the budget, but never less than
 /// 1. baseEffPointVal must be the price at strength 1, since EvaluateStrength(1) is 1.
 /// </summary>
 private static int MaximizeStrength(float baseEffPointVal, float maxPointVal)
 {
  var maxStrength = 1;
  while(EvaluateStrength(maxStrength + 1) * baseEffPointVal < maxPointVal)
   maxStrength++;
  return maxStrength;
 }
 
 private static int MaximizeDuration(float baseEffPointVal, float maxPointVal, SpellEffect se)
 {
  var maxDur = 1;
  if(!CanHaveDuration(se))
   return maxDur;
  while(EvaluateDuration(se, maxDur + 1) * baseEffPointVal < maxPointVal)
   maxDur++;
  return maxDur;
 }
 
 private static bool CanHaveDuration(SpellEffect se)
 {
  // Probes at duration 50: the result is true only for effects whose price changes with duration.
  return EvaluateDuration(se, 50) != 1;
 }
}
