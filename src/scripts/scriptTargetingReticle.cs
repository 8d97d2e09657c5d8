/*
 * Moves the reticle between whole-unit grid points, either by a mouse raycast against the Floor
 * layer or by axis steps. It never lets the reticle go beyond targetingRange from the player. Held
 * axis input steps at most once per waitingPeriod, and releasing both axes lets the next press
 * step at once. When size is above 1, getPositions expands the reticle into a square of cells
 * around its centre.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class scriptTargetingReticle : scriptSpellTargetingCollider
{
    public Transform player;
    public int size;
    /// <summary>
    /// Static, so every reticle shares one range; NonSerialized keeps it out of saved data.
    /// </summary>
    [NonSerialized]
    public static float targetingRange = 10;

    private Vector3 mousePos;

    /// <summary>
    /// Minimum seconds between repeated axis steps while input is held, 0.25 by default.
    /// </summary>
    private float waitingPeriod;
    private float lastPressed;
    private Transform myGraficks;

    private float originalY;
    public scriptTargetingReticle()
    {
        size = 1;
        waitingPeriod = .25f;
    }

    public override void Start()
    {
        base.Start();
        myGraficks = transform.Find("Graficks");
    }

    public virtual void OnEnable()
    {
        // Records the cursor on enable, so a still mouse does not pull the reticle off the
        // position EnableMe just set.
        mousePos = Input.mousePosition;
    }

    public virtual void Update()
    {
        if (Input.mousePosition != mousePos)
        {
            mousePos = Input.mousePosition;

            Ray ray = Camera.main.ScreenPointToRay(mousePos);
            RaycastHit hit = new RaycastHit();
            // Mask with only the Floor layer's bit set; the ray reaches 100 units.
            int layer_mask = 1 << LayerMask.NameToLayer("Floor");
			
            // Hits out of range leave the reticle in place; hits in range round each axis, e.g.
            // (3.4, 0, -2.6) becomes (3, 0, -3).
            if (Physics.Raycast(ray, out hit, 100, layer_mask))
				if (Vector3.Distance(hit.point, player.position) <= targetingRange)
                	transform.position = new Vector3(Mathf.RoundToInt(hit.point.x), Mathf.RoundToInt(hit.point.y), Mathf.RoundToInt(hit.point.z));
        }
   
        if (Time.time > lastPressed + waitingPeriod)
        {
            Vector3 dir = Vector3.zero;

            // Horizontal wins over Vertical; an axis of 0.7 rounds to 1 and -0.6 to -1, giving a
            // one-unit step.
            if (Mathf.Abs(Input.GetAxis("Horizontal")) >= .5f) dir = new Vector3(Mathf.RoundToInt(Input.GetAxis("Horizontal")), 0, 0);
            else if (Mathf.Abs(Input.GetAxis("Vertical")) >= .5f) dir = new Vector3(0, 0, Mathf.RoundToInt(Input.GetAxis("Vertical")));


            if (dir != Vector3.zero)
            {
				// A step that would leave range is refused, but lastPressed is still updated, so
				// held input keeps waiting.
				if (Vector3.Distance(transform.position+dir, player.position) <= targetingRange)
                	transform.position += dir;
                lastPressed = Time.time;
            }
        }

        // Setting -1 lets the time check pass on the next press without waiting.
        if (Mathf.Abs(Input.GetAxis("Horizontal")) < .5f && Mathf.Abs(Input.GetAxis("Vertical")) < .5f) lastPressed = -1;
    }

    public override Vector3[] getPositions()
    {
        if (size == 1) return base.getPositions();
        
        Vector3 center = transform.position;
        List<Vector3> pos = new List<Vector3>();
        // Builds a square of side 2*size-1 at the centre's height, with the loop variable y used
        // as z; e.g. size 2 at (5,0,5) gives 9 points with x and z from 4 to 6.
        for (float x = center.x - (size-1); x <= center.x + (size-1); x += 1)
            for (float y = center.z - (size-1); y <= center.z + (size-1); y += 1)
                pos.Add(new Vector3(x, center.y, y));

        return pos.ToArray();
    }
}
