/*
 * Base controller for characters. Start caches sibling components and the stepper and level
 * creator from the "Stepper" object, registers NewStepReset and AfterTeleport as the active
 * object's callbacks, and starts the InitWizardness coroutine. These three are empty here, for
 * subclasses to override. Kill passes the death to the active object and disables this component.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class scriptCharacterController : MonoBehaviour
{
    protected scriptActiveObject ao;
    protected scriptCharacter characterness;
    protected scriptWizard wizardness;
    protected scriptStepper stepper;
    protected scriptLevelCreate levelCreator;

    public virtual void Start()
    {
        ao = GetComponent<scriptActiveObject>();
        characterness = GetComponent<scriptCharacter>();
        wizardness = GetComponent<scriptWizard>();
        GameObject gm = GameObject.Find("Stepper");
        if(gm) {
            stepper = gm.GetComponent<scriptStepper>();
            levelCreator = gm.GetComponent<scriptLevelCreate>();
        }
        if(ao) {
            ao.setNextStepResetCallback(new CallableAction(NewStepReset));
            ao.setTeleportCallback(new CallableAction(AfterTeleport));
        }
        StartCoroutine(InitWizardness());
    }

    protected virtual IEnumerator InitWizardness()
    {
        yield break;
    }

    public virtual void NewStepReset()
    {
    }

    protected virtual void AfterTeleport()
    {
    }

    public virtual bool isInAWall(Vector3 pos)
    {
        return ao.isImpassable(pos);
    }

    public virtual void Kill()
    {
        if(ao) ao.Kill();
        enabled = false;
    }
}
