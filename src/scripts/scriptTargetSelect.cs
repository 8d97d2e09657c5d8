/*
 * Waits until the stepper reports the configured selecting state, then after 0.1 s shows a reticle
 * instantiated under this object and starts selection. While selecting, a mouse release or Submit
 * press hides the reticle. After another 0.1 s it hands the reticle's targets, positions and
 * current position to the wizard component on the same object. The triggered flag stops the state
 * check from re-arming until that hand-off finishes. A "SELECT A TARGET" box is drawn while
 * selection is active.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class scriptTargetSelect : MonoBehaviour
{
    public Transform targetingReticle;
    public GameState selectingState;

    private scriptStepper stepper;
    private scriptWizard wizardness;
    /// <summary>
    /// Set when the enable is scheduled and cleared only at the end of PassSelected, so each arming
    /// yields one selection round.
    /// </summary>
    private bool triggered;

    /// <summary>
    /// True between EnableMe and DisableMe, and gates both the input check and the on-screen
    /// prompt.
    /// </summary>
    private bool selecting;

    private scriptTargetingReticle reticleScript;

    public scriptTargetSelect()
    {
    }

    public virtual void Start()
    {
        GameObject obj = GameObject.Find("Stepper");
        if (obj) stepper = obj.GetComponent<scriptStepper>();
        wizardness = GetComponent<scriptWizard>();

        if (targetingReticle)
        {
            // Passing false to SetParent keeps the copy's local position equal to the prefab's
            // position, making it an offset from this object.
            Transform reticle = (Transform) UnityEngine.Object.Instantiate(targetingReticle, targetingReticle.position, targetingReticle.rotation);
            reticle.SetParent(transform, false);
            reticleScript = reticle.GetComponent<scriptTargetingReticle>();
            reticleScript.player = transform;
        }
    }

    public virtual void Update()
    {
        if (stepper.getGameState() == selectingState && !triggered && reticleScript)
        {
            // EnableMe runs 0.1 s later through Invoke, and triggered stops this from being
            // scheduled again every frame.
            Invoke("EnableMe",.1f);
            triggered = true;
        }

        if (selecting)
            if (Input.GetMouseButtonUp(0) || Input.GetButtonDown("Submit"))
                if (reticleScript)
                {
                    // Targets and positions are read now, before the reticle is hidden, and the
                    // coroutine delivers them later.
                    StartCoroutine(PassSelected(reticleScript.getTargets(), reticleScript.getPositions()));
                    DisableMe();
                }
                else DisableMe();
    }

    public virtual void OnGUI()
    {
        if (selecting)
        {
            GUI.Box(new Rect(Screen.width/2-100, Screen.height- 100,200,20), "SELECT A TARGET");
        }
    }

    private void EnableMe()
    {
        selecting = true;
        // Each round starts the reticle at this object's position rather than where the last round
        // ended.
        reticleScript.transform.position = transform.position;
        reticleScript.gameObject.active = true;
    }

    private void DisableMe()
    {
        selecting = false;
        reticleScript.gameObject.active = false;
    }

    private IEnumerator PassSelected(GameObject[] selectedOnes, Vector3[] selectedPoses)
    {
        yield return new WaitForSeconds(.1f);

        if (wizardness)
            if (selectedOnes != null)
                wizardness.AfterSelectCallback(selectedOnes, selectedPoses, reticleScript.transform.position);
            else wizardness.AfterSelectCallback(new GameObject[0], selectedPoses, reticleScript.transform.position);
        
        // Re-arms the state check, so if the stepper is still in the selecting state, the next
        // Update schedules another round.
        triggered = false;
    }

    public virtual void Main()
    {
    }
}
