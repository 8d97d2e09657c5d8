using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class scriptTractor : MonoBehaviour {
    /// <summary>
    /// States run Initial, then Plowing, then Finished. Finished unregisters the tractor from the
    /// level creator and destroys it.
    /// </summary>
    private TractorState state= TractorState.Initial;
    private Bounds fromRoom;
    private Bounds toRoom;
    private scriptLevelCreate levelCreator;
    private Vector3 goalPoint;
    private int stepsInOneDirection;

    public virtual void Start() {}

    public virtual void Update() {
        // Does nothing until Init has supplied both rooms and the level creator.
        if (RuntimeServices.EqualityOperator(fromRoom, null) ||
                RuntimeServices.EqualityOperator(toRoom, null) || levelCreator == null) return;
        switch (state) {
            case TractorState.Initial:
                FindExactPoints();
                state= TractorState.Plowing;
                break;
            case TractorState.Plowing:
                StepForward();
                DeviateDirectionMaybe();
                break;
            case TractorState.Finished:
                levelCreator.RemoveTractor(gameObject);
                UnityEngine.Object.Destroy(gameObject);
                break;
        }
    }

    public virtual void Init(Bounds from, Bounds to, scriptLevelCreate lc) {
        fromRoom= from;
        toRoom= to;
        levelCreator= lc;
    }

    public virtual TractorState getState() {return state;}

    private void FindExactPoints() {
        // Set first because MajorDirection reads goalPoint and the current position.
        goalPoint= toRoom.center;
        transform.position= fromRoom.center;///Starting point
        transform.rotation= Quaternion.LookRotation(MajorDirection());
        // The goal is the near edge of the target room plus a random sideways offset within its
        // extents. For example, center (10,0,20), extents (3,0,4), facing +z and offset 0.25 give
        // (10.75,0,16), which rounds to (11,0,16).
        goalPoint= toRoom.center 
            - Vector3.Scale(toRoom.extents, transform.forward)///Back point on the door
            + UnityEngine.Random.Range(-1.0f,1.0f)
                * Vector3.Scale(toRoom.extents, transform.right);///Offsets for a better variety of paths
        goalPoint= new Vector3(Mathf.RoundToInt(goalPoint.x), Mathf.RoundToInt(goalPoint.y), Mathf.RoundToInt(goalPoint.z));///Round to int so it's in the middle of a tile
        // Half the time the tractor starts along the minor axis, but only when the tile two past
        // fromRoom's edge on that side is out of bounds.
        if (UnityEngine.Random.Range(0,2) == 0) {///Fallback: can be minor to minor
            Quaternion minorRotation= Quaternion.LookRotation(MinorDirection());///But first only if lower has no minor entrance on the fallback side
            float extentsDot= Vector3.Scale(fromRoom.extents, MinorDirection()).magnitude;
            Vector3 posCheck= fromRoom.center + MinorDirection() * (extentsDot + 2);///Checking on that fallback side
            if (levelCreator.IsInBounds((int)posCheck.x, (int)posCheck.z))
                transform.rotation= minorRotation;
            ///If the fallback is in bounds, then its lower has a minor entrance on the fallback side, so it should not head that way
        }
        // The start is the far edge of the source room along the chosen heading, with a random
        // sideways offset.
        transform.position= fromRoom.center///Moving to spot
            + Vector3.Scale(fromRoom.extents, transform.forward)///Front point on the door
            + UnityEngine.Random.Range(-1.0f,1.0f)
                * Vector3.Scale(fromRoom.extents, transform.right);///Offsets for a better variety of paths
        transform.position= new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), Mathf.RoundToInt(transform.position.z));///Round to int so it's in the middle of a tile
        stepsInOneDirection= 0;
    }

    /// <summary>
    /// On a tie the x axis counts as major. Mathf.Sign(0) is 1, so a zero difference points
    /// positive.
    /// </summary>
    private Vector3 MajorDirection() {///North Or South if major is north-south, East Or West otherwise
        Vector3 posDif= goalPoint - transform.position;
        return Mathf.Abs(posDif.x) < Mathf.Abs(posDif.z) ? new Vector3(0,0,Mathf.Sign(posDif.z))
                                                         : new Vector3(Mathf.Sign(posDif.x),0,0);
    }

    private Vector3 MinorDirection() {///The opposite of Major
        Vector3 posDif= goalPoint - transform.position;
        return Mathf.Abs(posDif.x) >= Mathf.Abs(posDif.z) ? new Vector3(0,0,Mathf.Sign(posDif.z))
                                                          : new Vector3(Mathf.Sign(posDif.x),0,0);
    }

    private void DeviateDirectionMaybe() {
        float LeavingProb= 0.4f;
        int LeavingDegrees= 5;
        Vector3 majorDir= MajorDirection();
        Vector3 oldForward= transform.forward;
        Vector3 oldRight= transform.right;
        // The tractor only changes course after at least two straight steps.
        if (stepsInOneDirection >= 2)
            if (majorDir == transform.forward)///The main chance of turning randomly
                transform.Rotate(Vector3.up * ((UnityEngine.Random.Range(-LeavingDegrees,LeavingDegrees+1) / LeavingDegrees) * 90));
            else if (Mathf.RoundToInt(Vector3.Dot(majorDir,transform.forward)) == -1)///To be sure it doesnt walk like an idiot in the minor range
                transform.rotation= Quaternion.LookRotation(MinorDirection());
            else if (UnityEngine.Random.Range(0.0f,1.0f) <= LeavingProb)///A probability of turning to the major route thus not walking completely off course
                transform.rotation= Quaternion.LookRotation(majorDir);
        // When the next tile is in the source room or out of bounds, an unchanged heading turns
        // perpendicular. For example, old right (1,0,0) keeps only the x part of major plus minor.
        // A heading already turned this step is reversed instead.
        if (fromRoom.Contains(transform.position + transform.forward)///Avoid backtracking
                || !(levelCreator.IsInBounds((int)(transform.position + transform.forward).x, (int)(transform.position + transform.forward).z))///Stay in bounds!!!
        ) if (oldForward == transform.forward) transform.rotation= 
                    Quaternion.LookRotation(Vector3.Scale(majorDir+MinorDirection(), Vector3.Scale(oldRight,oldRight)));///Rotate sideways or backwards
            else transform.rotation= Quaternion.LookRotation(-transform.forward);
        if (fromRoom.Contains(transform.position + transform.forward)///If still blocked, give up and return to a major direction
                || !(levelCreator.IsInBounds((int)(transform.position + transform.forward).x, (int)(transform.position + transform.forward).z)))
            transform.rotation= Quaternion.LookRotation(majorDir);
        if (Vector3.Dot(oldForward, transform.forward) < -0.5f) print("180 turn!");///This should never happen
        // The straight-step counter restarts only when the heading actually changed.
        if (oldForward != transform.forward) stepsInOneDirection= 0;
    }

    private void StepForward() {
        // The tile is cleared before moving, so the goal tile and the start tile both get cleared.
        levelCreator.ClearPosition(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z));///Clear path!
        // Position and goal are both rounded to whole tiles, so stepping one unit can land exactly
        // on the goal.
        if (transform.position == goalPoint) state= TractorState.Finished;
        else {
            transform.Translate(Vector3.forward);
            stepsInOneDirection++;
            if (toRoom.Contains(transform.position)) state= TractorState.Finished;
        }
    }
}
