using UnityEngine;
using System;
using System.Collections.Generic;
using Boo.Lang;

/// <summary>
/// Grid actor driven by the Stepper: each frame it acts only when its pending stage equals the
/// stepper's current stage, and it moves through steps rather than physics.
/// </summary>
[System.Serializable]
public class scriptActiveObject : MonoBehaviour
{
    /* ATTRIBUTES */
    public AIBehavior onMeetsWall = AIBehavior.Stop; //what to do when run into a wall??
    public bool stationary = false; //whether or not we have been move in-game
    private scriptStepper stepper; //the actual timing of the game (the other objects are reactants)
    private scriptLevelCreate levelCreator; //so "stationary" objects like signtext and items can get correct tile colliders
    private scriptSpriteHandler[] sprites; //for animation
    private Vector3 desiredPos = Vector3.zero; //for visual movement
    private Vector2 velocity = Vector2.zero; //what to do should we promenade
    private Vector2 facing; //where should we look
    private float myStep; //in combination, my movement increments (not in radians)
    private StepStage pendingAction = StepStage.Deciding; //what I feel like doing (so far)
    private StepStage savedAction = StepStage.Deciding; //what I should do after ticks
    private ICallable PreTransitionCallback; //what to do when I get the signal to make transitions, before actually making transitions
    private ICallable TransitionCallback; //what to do when I get the signal to make transitions, after actually making them
    private ICallable ResetCallback; //what to do when I just got hurt/moved
    private ICallable ConditionsCallback; //what to do when I am processing time while chill
    private Func<bool> CastSpellCallback; //what to do when it is my turn to cast a spell
    private Func<StepStage> MakeDecisionCallback; //what to do when it is my turn to generically decide something (so we don't need to know the logic of how to decide)
    private ICallable NextStepResetCallback; //object DNA
    private ICallable TeleportCallback; //object DNA
    private Vector2 nextVel; //what to do should we promenade (for end of turn change)
    private bool hasNewVel = false; //whether we should change direction at the end of the turn
    private float relativeSpeed = 1f; //to be equal to the player's
    private bool isCasting = false; //if busy casting a spell
    private scriptLoSFeelers losFeelers; //to find the bday-punching bag
    private bool firstVisionCheck = false;
    private Transform myGraficks; //for darkening
    private Renderer mmq; //for darkening on minimap
    private bool didInit = false;
    private Quaternion originalGraficksRot; //for sprite handling
    private bool knockingBack = false;
    private float knockbackStart;
    private ICallable knockCallback; //for cheeky, if-I-am-destroyed-do-this-afterwards (like _then-)
    private bool destroying = false; //for an edge-case in which we are both knocked back and were overstepped (so the knockback does the controls)

    /* FUNCTIONS */
    public virtual void Main() { }

    public virtual void Start()
    {
        if (!didInit)
        {
            //prepare object
            myGraficks = transform.Find("Graficks");
            if (myGraficks) { originalGraficksRot = myGraficks.rotation; }
            facing = new Vector2(transform.forward.x, transform.forward.z);

            //prepare machine
            GameObject gm = GameObject.Find("Stepper");
            if (gm)
            {
                stepper = gm.GetComponent<scriptStepper>();
                // Sync the step counter before registering, so the first MoveToStep does not cover
                // every step since time zero in one jump.
                if (stepper) CatchUpStep();

                levelCreator = gm.GetComponent<scriptLevelCreate>();
            }
            if (stepper) stepper.Register(this);

            //prepare ala los feelers, for if we're a punch bag
            losFeelers = GetComponentInChildren<scriptLoSFeelers>();
            sprites = GetComponentsInChildren<scriptSpriteHandler>();
            // Objects with LoS feelers are skipped by CheckDark, so their sprites are made visible
            // here instead.
            if (sprites.Length > 0 && losFeelers)
            {
                foreach (scriptSpriteHandler sh in sprites) sh.SetVisible(true);
            }

            //prepare minimap
            Transform mmqT = transform.Find("mmQuad");
            if (mmqT) { mmq = mmqT.GetComponent<Renderer>(); }

            //misc init
            desiredPos = transform.position;
            CheckDark();
        }
    }

    //so the recursive read doesn't get caught in a real race condition
    public virtual void OnDestroy()
    {
        // Set before the knockback callback runs, so that callback skips TeleportCallback while
        // the object is going away.
        destroying = true;
        if (stepper) stepper.Unregister(this);
        if (knockingBack) knockCallback.Call(new object[0]);
    }

    /* MAIN SCRIPT */
    public virtual StepStage getPending() { return pendingAction; }
    public virtual void setPending(StepStage newAction)
    {
        // A new action is taken only while deciding. During Ticks it is saved and applied by
        // DoTheTicks. In any other stage it is ignored.
        if (pendingAction == StepStage.Deciding) { pendingAction = newAction; }
        else if (pendingAction == StepStage.Ticks) { savedAction = newAction; }
        //else let the AI override my control
    }
    private void ReleasePending() { pendingAction = StepStage.None; }
    public virtual void ResetPending()
    {
        // Sends the object back through the Ticks stage for another turn.
        pendingAction = StepStage.Ticks;
        if (NextStepResetCallback != null) NextStepResetCallback.Call(new object[0]);
    }

    public virtual Vector2 getVelocity() { return velocity; }
    /// <summary>
    /// Velocity is never changed directly. It is queued and applied only by TransitionNewDirection.
    /// </summary>
    public virtual void setVelocity(Vector2 newVel) { setVelocityNext(newVel); } //must queue until turn change
    /// <summary>
    /// Normalized, so a move covers one tile per step whatever the input length. A zero vector
    /// stays zero.
    /// </summary>
    public virtual void setVelocityNext(Vector2 newVel) { nextVel = newVel.normalized; hasNewVel = true; }
    public virtual Vector2 getFacing() { return facing; }
    private void UpdateDesiredPos()
    {
        if (velocity != Vector2.zero)
        {
            if (desiredPos == Vector3.zero) { desiredPos = transform.position; }

            /* we don't move physically, update desired position */
            if ((levelCreator) && (!stationary))
                levelCreator.updateLevelMovingObjects(Mathf.RoundToInt(desiredPos.x), Mathf.RoundToInt(desiredPos.z), null);

            // Based on the current position, not the old target. Example: position (3,0,5) with
            // velocity (0,1) gives target (3,0,6). The old cell is cleared above before the new
            // one is claimed.
            desiredPos = new Vector3(transform.position.x + velocity.x, 0, transform.position.z + velocity.y);

            if ((levelCreator) && (!stationary))
                levelCreator.updateLevelMovingObjects(Mathf.RoundToInt(desiredPos.x), Mathf.RoundToInt(desiredPos.z), transform);
        }
    }
    /// <summary>
    /// Without a generated level, desiredPos is not kept up to date, so the target is worked out
    /// from the live position.
    /// </summary>
    public virtual Vector3 getDesiredPos() { return ((levelCreator) && (!(levelCreator.dontGenerate))) ? desiredPos : (transform.position + new Vector3(velocity.x, 0, velocity.y)); }

    /* action stage functions */
    public virtual void DoTheTicks()
    {
        if (ConditionsCallback != null) { ConditionsCallback.Call(new object[0]); }
        // Resume whatever setPending saved during Ticks, then go back to accepting decisions.
        pendingAction = savedAction;
        savedAction = StepStage.Deciding;
    }
    public virtual void DoTheDeciding() //handles original movement
    {
        if (MakeDecisionCallback != null)
        {
            pendingAction = MakeDecisionCallback(); //our last act of agency, then transitional states take over...
            // If the callback returns Deciding, nothing changes and it decides again next frame.
            if (pendingAction != StepStage.Deciding)
            {
                // Any decision other than moving queues a zero velocity, so MakeTransitions stops
                // the object.
                if (pendingAction != StepStage.Moving) { setVelocity(Vector2.zero); }
                MakeTransitions();
            }
        }
        else ReleasePending();
    }
    private void SnapToGrid()
    {
        int roundX = Mathf.RoundToInt(transform.position.x);
        transform.position = new Vector3(roundX, transform.position.y, transform.position.z);
        int roundZ = Mathf.RoundToInt(transform.position.z);
        transform.position = new Vector3(transform.position.x, transform.position.y, roundZ);
    }
    private void TransitionNewDirection()
    {
        if (hasNewVel)
        {
            velocity = nextVel;
            CalculateFacing();
            hasNewVel = false;
        }
    }
    private void MakeTransitions()
    {
        // Order matters: pre-callback, apply the queued direction, post-callback, wall reactions,
        // and the occupancy update last so it reflects the final direction.
        if (PreTransitionCallback != null) { PreTransitionCallback.Call(new object[0]); }
        TransitionNewDirection();
        if (TransitionCallback != null) { TransitionCallback.Call(new object[0]); }
        CheckAIReactions();
        UpdateDesiredPos();
    }
    public virtual bool isInAWall(Vector3 pos)
    {
        /*levelCreator does manage paths, we just needed something to take action on our stuff*/
        if ((levelCreator) && (!(levelCreator.dontGenerate)))
        {
            return levelCreator.AtMapPos(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z)) == ObjectKeyNames.Wall;
        }
        else
        {
            // Physics fallback when there is no generated level grid.
            int wallMask = 1 << LayerMask.NameToLayer("Wall");
            return Physics.OverlapSphere(pos, 0.1f, wallMask).Length != 0;
        }
    }
    public virtual bool isImpassable(Vector3 pos)
    {
        /*simulation always dominates*/
        if ((levelCreator) && (!(levelCreator.dontGenerate)))
        {
            return levelCreator.CanMoveTo(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z)) == false;
        }
        else
        {
            // Unlike isInAWall, enemies and the player also block here.
            int playerMask = (1 << LayerMask.NameToLayer("Wall")) | (1 << LayerMask.NameToLayer("Enemies")) | (1 << LayerMask.NameToLayer("Player"));
            return Physics.OverlapSphere(pos, 0.1f, playerMask).Length != 0;
        }
    }
    public virtual void DoTheMove()
    {
        /*poor implementation decision made before we realized wait times...*/
        if (sprites.Length > 0)
        {
            foreach (scriptSpriteHandler sh in sprites) sh.Walk();
        }
        if (StopAtWholeStep())
        {
            if (losFeelers) losFeelers.CheckVision();
            CheckDark();
            if (sprites.Length > 0)
            {
                foreach (scriptSpriteHandler sh in sprites) sh.StopWalking();
            }

            // Faster objects can still lag the global step after one tile. Example: speed 2 at
            // stepper step 1 stops at own step 0.5, so it takes another turn.
            if (Mathf.Abs(stepper.getStep() - getStep()) > 0.01f)
            {
                print("I get to go again!");
                ResetPending();
            }
            else ReleasePending();
            // Queue the stop and round x and z to remove float drift from the frame-by-frame
            // movement.
            setVelocity(Vector2.zero);
            SnapToGrid();
        }
        else MoveToStep(stepper.getStep());
    }
    public virtual void ForcedTransitions()
    {
        TransitionNewDirection();
        CheckAIReactions();
    }
    public virtual bool StopAtWholeStep()
    {
        // Compared in own step units. Example: speed 2, stepper step 1, myStep 0 gives floor(2) >
        // 0. It then moves to step 0.5, which is exactly one tile.
        if (Mathf.Floor(stepper.getStep() * relativeSpeed) > Mathf.Floor(myStep))
        {
            MoveToStep(Mathf.Floor(myStep + 1) / relativeSpeed);
            return true;
        }
        else return false;
    }
    public virtual void MoveToStep(float toStep)
    {
        // Steps only go forward. A target at or behind the current step is ignored.
        if (toStep > getStep())
        {
            // One tile per own step. Example: a step delta of 0.25 at speed 2 moves 0.5 of a tile.
            transform.position += new Vector3(velocity.x, 0, velocity.y) * (toStep - getStep()) * relativeSpeed;
            setStep(toStep);
        }
    }
    public virtual void DoTheSpell()
    {
        if (!isCasting)
        {
            if (CastSpellCallback != null)
            {
                // isCasting blocks recasting until ReleaseCastLock clears it.
                if (CastSpellCallback())
                {
                    if (sprites.Length > 0)
                    {
                        foreach (scriptSpriteHandler sh in sprites) sh.Attack();
                    }
                    isCasting = true;
                }
            }
            else ReleasePending();
        }
    }
    public virtual bool MyTurnOrNo() { return stepper.ObtainLock(this); }
    public virtual void ReleaseLock() { stepper.ReleaseLock(this); }
    public virtual void ReleaseCastLock()
    {
        ReleasePending();
        ReleaseLock();
        isCasting = false;
        if (losFeelers) losFeelers.CheckVision();
    }

    public virtual Vector3 PosAhead() { return transform.position + new Vector3(facing.x, 0, facing.y); }
    public virtual Vector3 PosHalfAhead() { return transform.position + new Vector3(facing.x, 0, facing.y) / 2; }
    public virtual void setTransitionCallback(ICallable cbFunc) { TransitionCallback = cbFunc; }
    public virtual void setResetCallback(ICallable cbFunc) { ResetCallback = cbFunc; }
    public virtual void setConditionsCallback(ICallable cbFunc) { ConditionsCallback = cbFunc; }
    public virtual void setCastSpellCallback(Func<bool> cbFunc) { CastSpellCallback = cbFunc; }
    public virtual void setMakeDecisionCallback(Func<StepStage> cbFunc) { MakeDecisionCallback = cbFunc; }
    public virtual void setNextStepResetCallback(ICallable cbFunc) { NextStepResetCallback = cbFunc; }
    public virtual void setTeleportCallback(ICallable cbFunc) { TeleportCallback = cbFunc; }

    /// <summary>
    /// myStep is stored in own units: global step × relativeSpeed.
    /// </summary>
    public virtual float getStep() { return myStep/relativeSpeed; }
    private void setStep(float newStep) { myStep = newStep*relativeSpeed; }
    public virtual void CatchUpStep() { setStep(stepper.getStep()); }
    /// <summary>
    /// Rescales myStep so getStep stays the same. Example: myStep 3 at speed 1 becomes 6 at speed
    /// 2, and getStep is still 3.
    /// </summary>
    public virtual void setSpeed(float newSpeed) { myStep *= newSpeed/relativeSpeed; relativeSpeed = newSpeed; }

    public virtual void TeleportRandom(int distance)
    {
        // Free the old occupancy cell before searching.
        if ((levelCreator) && (!stationary))
            levelCreator.updateLevelMovingObjects(Mathf.RoundToInt(desiredPos.x), Mathf.RoundToInt(desiredPos.z), null);

        int playerMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Enemies")) | (1 << LayerMask.NameToLayer("Wall")) | (1 << LayerMask.NameToLayer("Item"));
        int floorMask = 1 << LayerMask.NameToLayer("Floor");

        /*this could be more elegant, but it works*/
        Vector3 currentPos = new Vector3();
        // After 100 failed tries, shrink the distance by 10%, at least 1. Examples: 20 becomes 18,
        // and 5 becomes 4.
        for (int sanityCheck = 0;; distance -= Mathf.Max(1, Mathf.RoundToInt(distance * 0.1f)))
        {       //slightly decentralize
            for (sanityCheck = 0; sanityCheck < 100; sanityCheck++)
            {
                // The offsets always sum to exactly distance in Manhattan terms. Example: distance
                // 3 with v2D_1 = 1 gives (±1, 0, ±2).
                int v2D_1 = UnityEngine.Random.Range(0, distance + 1);
                int sgn1 = (UnityEngine.Random.Range(0, 2) * 2) - 1; //-1 or 1
                int sgn2 = (UnityEngine.Random.Range(0, 2) * 2) - 1; //-1 or 1
                currentPos = transform.position + new Vector3(v2D_1 * sgn1, 0, (distance - v2D_1) * sgn2);
                // Without a level grid, a spot counts as free if nothing blocking overlaps it and
                // it lies on floor.
                if ((!(levelCreator)) || (levelCreator.dontGenerate))
                {
                    if (Physics.OverlapSphere(currentPos, 0.1f, playerMask).Length == 0 && Physics.OverlapSphere(currentPos, 0.1f, floorMask).Length > 0)
                    { break; } else
                    { continue; }
                }
                // With a grid, a spot counts as free if the tile is Blank and no moving object
                // occupies it.
                if ((levelCreator.AtMapPos(Mathf.RoundToInt(currentPos.x), Mathf.RoundToInt(currentPos.z)) == ObjectKeyNames.Blank) && ((levelCreator.getLevelMovingObject(Mathf.RoundToInt(currentPos.x), Mathf.RoundToInt(currentPos.z))) == null))
                { break; } //break at the first opportunity of a normal possible place
            }
            if (sanityCheck < 100)
            { break; } //break if a possible place was found
        }
        transform.position = currentPos;
        // Set directly so there is no visual slide to the new spot.
        desiredPos = transform.position; //NO RENDER CATCHUP
        if ((levelCreator) && (!stationary))
            levelCreator.updateLevelMovingObjects(Mathf.RoundToInt(desiredPos.x), Mathf.RoundToInt(desiredPos.z), transform);

        if (TeleportCallback != null) { TeleportCallback.Call(new object[0]); }

        if (levelCreator) levelCreator.PlayerLooks();
    }
    public virtual void CheckDark()
    {
        if ((levelCreator) && (myGraficks))
        {
            if (!(losFeelers))
            {
                // Only objects without LoS feelers are hidden by darkness.
                bool visible = !(levelCreator.IsDark(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));

                if (sprites.Length > 0) { foreach (scriptSpriteHandler sh in sprites) sh.SetVisible(visible); }
                else { myGraficks.gameObject.SetActive(visible); }

                if (mmq) mmq.enabled = visible;

                if (visible && transform.tag == "Enemy") { levelCreator.EnemyHere(transform.position); }
            }
        }
    }
    public virtual void CheckAIReactions()
    {
        if (onMeetsWall != AIBehavior.FallOff)
        {
            /*increased maximum is better*/
            int crossRoads;
            // Up to 4 reactions, each probing half a tile ahead and 0.5 up. If every direction
            // hits a wall, the object stops.
            for (crossRoads = 0; (crossRoads < 4) && isInAWall(PosHalfAhead() + 0.5f * Vector3.up); crossRoads++)
            {
                PerformAIReaction(onMeetsWall);
            }
            if (crossRoads == 4) { PerformAIReaction(AIBehavior.Stop); } //protect us from this eventuality
        }
    }
    public virtual void PerformAIReaction(AIBehavior reaction)
    {
        if (reaction == AIBehavior.Stop) { setVelocity(Vector2.zero); }
        else if ((reaction != AIBehavior.FallOff) && (reaction == AIBehavior.TurnBack)) { setVelocity(velocity * -1); }
        else if (reaction == AIBehavior.TurnRight) { setVelocity(new Vector2(velocity.y, -velocity.x)); }
        else if (reaction == AIBehavior.TurnLeft) { setVelocity(new Vector2(-velocity.y, velocity.x)); }
        // Applies the queued velocity now, so the next wall probe uses the new facing.
        TransitionNewDirection(); //make our change immediately
    }

    private void CalculateFacing()
    {
        // When the new velocity is zero, the old facing is kept.
        if ((hasNewVel) && (nextVel.magnitude > 0)) { setFacing(nextVel); }
        else if (velocity.magnitude > 0) { setFacing(velocity); }
        else { setFacing(facing); }
    }
    public virtual void setFacing(Vector3 newFacing) { setFacing(new Vector2(newFacing.x, newFacing.z)); }
    public virtual void setFacing(Vector2 newFacing)
    {
        // Snaps to the dominant axis, and a tie goes to x. Example: (0.6, 0.8) becomes (0, 1), and
        // (1, 1) becomes (1, 0).
        if (Mathf.Abs(newFacing.x) < Mathf.Abs(newFacing.y)) { newFacing.x = 0; }
        else { newFacing.y = 0; }

        facing = newFacing.normalized;
        transform.LookAt(transform.position + new Vector3(facing.x, 0, facing.y), Vector3.up);

        if (sprites.Length > 0)
        {
            foreach (scriptSpriteHandler sh in sprites)
            {
                sh.SetFacing(facing);
                // Undoes the LookAt rotation on the graphics, so the sprites handle facing
                // themselves.
                myGraficks.rotation = originalGraficksRot; //for non-spinning things
            }
        }
    }

    /// <summary>
    /// Searches diamond rings of growing Manhattan radius around the object, picking cells at
    /// random within each ring. It returns the first cell with no item and no wall.
    /// </summary>
    public virtual Vector3 NearestItemlessPosition()
    {
        Vector3 candidate = transform.position;
        int deferredCount = 0;
        System.Collections.Generic.List<Vector3> deferred = new System.Collections.Generic.List<Vector3>();
        int itemMask = 1 << LayerMask.NameToLayer("Item");
        // The item probe is raised 0.2 with radius 0.25, so it catches items resting on the tile.
        while ((Physics.OverlapSphere(candidate + 0.2f * Vector3.up, 0.25f, itemMask).Length != 0) || isInAWall(candidate))
        {
            /*we didn't find a good spawn candidate, need to defer*/
            if (deferred.Count == 0)
            {
                /*in case no sphere intersected with our paths before*/
                int v2D_1 = ++deferredCount; //so non-impossible
                int v2D_2 = 0; //so opposite
                Vector3 postDeferred = transform.position + new Vector3(v2D_1, 0, v2D_2);
                // Walks the ring from (r,0) until it returns to the start, which gives 4r cells.
                // Example: r = 1 gives (1,0), (0,1), (-1,0), (0,-1).
                while (!(deferred.Contains(postDeferred)))
                {
                    deferred.Add(postDeferred);
                    /*move along a diagonal ring until no more on the list*/
                    /* v2D_1 increases, v2D_2 decreases */
                    /* if v2D_1' is not within limits, pivot
                         new v2D_1 moves back; new v2D_2 moves along the v2D_1'-'d ring */
                    if ((v2D_1 > 0) && (v2D_2 >= 0))
                    {
                        /* case (1,1) */
                        v2D_1 -= 1;
                        v2D_2 += 1;
                    }
                    else if ((v2D_1 <= 0) && (v2D_2 > 0))
                    {
                        /* case (0,1) */
                        v2D_1 -= 1;
                        v2D_2 -= 1;
                    }
                    else if ((v2D_1 < 0) && (v2D_2 <= 0))
                    {
                        /* case (-1,0) */
                        v2D_1 += 1;
                        v2D_2 -= 1;
                    }
                    else if ((v2D_1 >= 0) && (v2D_2 < 0))
                    {
                        /* case (0,-1) */
                        v2D_1 += 1;
                        v2D_2 += 1;
                    }
                    postDeferred = transform.position + new Vector3(v2D_1, 0, v2D_2);
                }
            }
            // Random pick without replacement. When the ring runs out, the next pass builds the
            // next radius.
            int deferredIndex = UnityEngine.Random.Range(0, deferred.Count);
            candidate = deferred[deferredIndex];
            deferred.RemoveAt(deferredIndex);
        }
        return candidate;
    }

    public virtual void GetHit()
    {
        if (sprites.Length > 0)
        {
            foreach (scriptSpriteHandler sh in sprites) sh.GetHit();
        }
    }
    public virtual void Knockback(Vector3 trajectory, ICallable cbFunc)
    {
        // A blocked target gets no movement, and the callback runs at once.
        if (isImpassable(transform.position + trajectory)) cbFunc.Call(new object[0]);
        else
        {
            // Runs when the knockback ends, or from OnDestroy if the object is destroyed
            // mid-knockback.
            knockCallback = new CallableAction(delegate
            {
                if ((TeleportCallback != null) && (!(destroying))) TeleportCallback.Call(new object[0]);
                cbFunc.Call(new object[0]);
            });
            // Not normalized. Update moves 4 × trajectory per second for 0.25 s, then snaps to
            // desiredPos. Example: (1,0,0) moves about 1 unit.
            velocity = new Vector2(trajectory.x, trajectory.z);
            UpdateDesiredPos();
            knockingBack = true;
            knockbackStart = Time.time;
        }
    }

    /*ok, this is a hack...*/
    public virtual void Kill()
    {
        if (stepper) stepper.Unregister(this);
        if ((levelCreator) && (!(stationary)))
            levelCreator.updateLevelMovingObjects(Mathf.RoundToInt(desiredPos.x), Mathf.RoundToInt(desiredPos.z), null);


        if (sprites.Length > 0)
        {
            foreach (scriptSpriteHandler sh in sprites) sh.Dead();
        }

        /*currently allows attacker to DoTheSpell, but it isn't an issue, whatever*/
        ReleasePending();

        // A disabled component gets no Update, so the knockback could never finish. Disabling is
        // therefore chained after the knockback callback.
        if (knockingBack)
        {
            ICallable childtelepostcallback = knockCallback;
            knockCallback = new CallableAction(delegate
            {
                childtelepostcallback.Call(new object[0]);
                enabled = false;
            });
        }
        else enabled = false;
    }

    public virtual void Update()
    {
        // Retries each frame until CheckVision reports true.
        if ((losFeelers) && (!(firstVisionCheck))) firstVisionCheck = losFeelers.CheckVision();
        // Acts only while playing, and only when the stepper is in this object's pending stage.
        if ((stepper) && (stepper.getGameState() == GameState.Playing) && (pendingAction == stepper.getStepStage()))
        {
            switch (pendingAction)
            {
                
                case StepStage.Ticks: { DoTheTicks(); break; }
                case StepStage.Deciding: { DoTheDeciding(); break; }
                case StepStage.Moving: { DoTheMove(); break; }
                case StepStage.PlayerCasting:
                case StepStage.Casting: { DoTheSpell(); break; }
                case StepStage.ReactToPlayerCasting: { pendingAction = StepStage.Deciding; break; }
                
                default: { break; }
            }
        }

        // Knockback animates every frame whatever the stage.
        if (knockingBack)
        {
            GetHit();
            if (Time.time - knockbackStart >= 0.25f)
            {
                transform.position = desiredPos; //effectively teleport
                knockingBack = false;
                velocity = Vector2.zero;
                knockCallback.Call(new object[0]);
            }
            else transform.position += new Vector3(velocity.x, 0, velocity.y) * 4 * Time.deltaTime;
        }
        
    }
}
