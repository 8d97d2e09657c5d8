/*
 * Turns player input into turn actions and menu control for a turn-based stepper. DetectInput is
 * handed to the action object as its decision callback. It yields Moving, PlayerCasting, None or
 * Deciding, and input is ignored while a popup is open. Update routes menu keys while playing or
 * in the menu, toggling the stepper's game state and turning pages. Health and energy changes go
 * into scriptPlayer's statics and the menu display. Proximity reports from EnemyHere decide at
 * each step reset whether fast-forward is allowed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 
using Boo.Lang; 

[Serializable]
public class scriptPlayerController : scriptCharacterController
{
    /// <summary>
    /// Enemy distance at or below this blocks the speed-up for the next step.
    /// </summary>
    public float tooClose;
    
    protected scriptMenu menu;
    protected scriptPlayer staticVars;
    protected bool cantSpeedUp;
    protected float closestEnemyDistance;
    protected scriptLoSFeelers losFeelers;
    protected bool axisStopper;
    protected bool onExit; 

    public scriptPlayerController()
    {
        tooClose = 5f;
    }

    public override void Start()
    {
        base.Start();
        // Found by path under the main camera; if it is missing, menu stays null.
        Transform menuTrans = Camera.main.transform.Find("UICamera/InGameUI/Menu");
        if(menuTrans) menu = menuTrans.GetComponent<scriptMenu>();
        // The action object calls DetectInput whenever it needs the player's next action.
        if(ao) ao.setMakeDecisionCallback(DetectInput);
        if(characterness) characterness.setName("You");
        losFeelers = GetComponentInChildren<scriptLoSFeelers>();
        staticVars = GetComponent<scriptPlayer>();
    }

    public virtual void Update()
    {
        // Playing and InMenu get the same handling; any other state skips menu input.
        var state = stepper.getGameState();
        switch(state) {
            case GameState.Playing:
                DetectMenu();
                break;
            case GameState.InMenu:
                DetectMenu();
                break;
        }
    }

    protected override IEnumerator InitWizardness()
    {
        // Waits one frame before reading scriptPlayer, so that component's Awake and this object's
        // Start have run.
        yield return null;
        staticVars.InitHealthAndEnergy();  //initializes these
        if(wizardness) { 
            wizardness.setEnergy(staticVars.GetEnergy());                       //and sets these
            wizardness.setInventory(staticVars.GetInventory());
            wizardness.setMemorizedSpells(staticVars.GetMemorizedSpells());
            // A player with no memorized spells is given one spell to memorize and another added
            // with quantity 10.
            if(wizardness.getMemorizedSpells().Count == 0) {
                wizardness.MemorizeSpell(Spell.New(true), false);
                wizardness.AddSpell(Spell.New(20f), 10, false);
            }
        }
        if(characterness) characterness.setHealth(staticVars.GetHealth());
    }

    public override void NewStepReset()
    {
        // Uses the distance collected during the step that just ended, then resets it to 2 *
        // tooClose so an enemy must report again; with tooClose 5, an enemy at 4 blocks speed-up
        // next step.
        cantSpeedUp = closestEnemyDistance <= tooClose; 
        closestEnemyDistance = 2 * tooClose;
    }

    public virtual void EnemyHere(Vector3 pos)
    {
        closestEnemyDistance = Mathf.Min(closestEnemyDistance, Vector3.Distance(transform.position, pos));
    }

    protected virtual StepStage DetectInput()
    {
        // A pending exit prompt uses up this decision, so no movement or cast is read on the same
        // call.
        if(DetectExit()) return StepStage.Deciding;
        StepStage input = StepStage.Deciding;
        if(!menu.anyPopups()) {
            input = DetectMovement();
            if(input == StepStage.Deciding)
                input = DetectSpellCast();
        }
        return input;
    }

    protected virtual StepStage DetectMovement()
    {
        bool didMove = false;
        Vector2 move = new Vector2();
        bool stand = Input.GetButton("StandStill");
        bool speedUp = Input.GetButton("SpeedUp");
        // Room speed is set to 20 only while the button is held and speed-up is allowed; otherwise
        // it is reset on every call.
        if(stepper && speedUp && (!cantSpeedUp)) stepper.setRoomSpeed(20);
        else if(stepper) stepper.ResetRoomSpeed(); 
        if(stepper && ao) {
            // Axis values of 0.5 or more count as a press, and horizontal input is checked first.
            if(Mathf.Abs(Input.GetAxis("Horizontal")) >= 0.5f) {
                move = new Vector2(Mathf.Sign(Input.GetAxis("Horizontal")), 0f);
                // Standing still or facing a wall only turns the player, and no move is made.
                if(!stand && !isInAWall(transform.position+new Vector3(move.x, 0f, move.y))) {
                    ao.setVelocity(move);
                    didMove = true;
                }
                else ao.setFacing(move);
            }
            // Vertical input counts only when horizontal produced no move.
            if(!didMove && (Mathf.Abs(Input.GetAxis("Vertical")) >= 0.5f)) {
                move = new Vector2(0f, Mathf.Sign(Input.GetAxis("Vertical")));
                if(!stand && !isInAWall(transform.position+new Vector3(move.x, 0f, move.y))) {
                    ao.setVelocity(move);
                    didMove = true;
                }
                else ao.setFacing(move);
            }
            // Holding both StandStill and SpeedUp without moving returns None.
            if(!didMove && stand && speedUp) return StepStage.None; 
        }
        return didMove? StepStage.Moving: StepStage.Deciding;
    }

    protected virtual StepStage DetectSpellCast()
    {
        // A turn is used only when the cast button is released and CastSpell returns true.
        return (wizardness && Input.GetButtonUp("CastSpell") && wizardness.CastSpell())? StepStage.PlayerCasting: StepStage.Deciding;  
    }

    protected virtual void DetectMenu() 
    {
        if(!menu.anyPopups()) {
            var pending = ao.getPending();
            // Menu keys are read only between player actions or while already in the menu.
            if((pending == StepStage.Deciding) || (stepper.getGameState() == GameState.InMenu)) {
                if(DetectExit()) return;
                if(stepper.getGameState() == GameState.InMenu) {
                    // axisStopper gives one page turn per push; it is cleared only when the raw
                    // axis returns to 0.
                    if(Input.GetAxisRaw("AdvanceMenu") == 1 && !axisStopper) {
                        menu.TurnPageForward();
                        axisStopper = true;
                    } else if(Input.GetAxisRaw("AdvanceMenu") == -1 && !axisStopper) {
                        menu.TurnPageBackward();
                        axisStopper = true;
                    }
                }
                // The Menu button toggles the menu; opening it refreshes items, then keyboard
                // detection, then turns to the page before the state changes.
                if(Input.GetButtonDown("Menu")) {          
                    var state = stepper.getGameState();
                    switch(state) {             
                        case GameState.Playing:
                            menu.UpdateItems(wizardness);
                            menu.RedetectKBUse();
                            menu.TurnToPage();
                            stepper.setGameState(GameState.InMenu);
                            break;
                        case GameState.InMenu:
                            stepper.setGameState(GameState.Playing);
                            break;
                    }
                } else if(Input.GetButtonDown("Inventory")) {
                    LoadMenu(MenuPage.Inventory);
                } else if(Input.GetButtonDown("SpellList")) {
                    LoadMenu(MenuPage.SpellSelect);
                }
            }
        }
        // Runs even while popups are open, so the latch is released whenever the axis returns to
        // rest.
        if(Input.GetAxisRaw("AdvanceMenu") == 0 && axisStopper) axisStopper = false; 
    }

    protected virtual bool DetectExit()
    {
        if(onExit) {
            // "No" does nothing; "Yes" reloads the current scene by name.
            menu.SummonPopup("Would you like to advance to the next level?", new string[]{"No", "Yes"}, 
                new ICallable[]{new CallableAction(delegate(){}), new CallableAction(delegate(){ Application.LoadLevel(Application.loadedLevelName); })}
            );
            // Cleared at once so the prompt appears a single time per OnExit.
            onExit = false;
            return true;
        }
        return false;
    }

    public virtual void OnExit()
    {
        onExit = true;  
    }

    protected virtual void LoadMenu(MenuPage page)
    {
        var state = stepper.getGameState();
        switch(state) {
            case GameState.Playing:
                menu.UpdateItems(wizardness);
                menu.RedetectKBUse();
                menu.TurnToPage((int)page);
                stepper.setGameState(GameState.InMenu);
                break;
            case GameState.InMenu:
                // Pressing the key of the page already shown, or asking for Status, closes the
                // menu; other pages are turned to.
                if(menu.IsOnPage(page) || (page == MenuPage.Status)) stepper.setGameState(GameState.Playing);
                else menu.TurnToPage((int)page);
                break;
        }
    }

    public virtual void ContinueFromMenu()
    {
        if(stepper.getGameState() == GameState.InMenu) stepper.setGameStatePlaying();
    }

    public virtual void UpdateHealth(int health)
    {
        staticVars.SetHealth(health);
        if(menu) menu.UpdateHealth(health); 
    }

    public virtual void UpdateMaxHealth(int health)
    {
        if(menu) menu.UpdateMaxHealth(health);
    }

    public virtual void UpdateEnergy(int energy)
    {
        staticVars.SetEnergy(energy);
        menu.UpdateEnergy(energy);
    }

    public virtual void UpdateMaxEnergy(int energy)
    {
        menu.UpdateMaxEnergy(energy);
    }

    public override void Kill()
    {
        base.Kill();
        if(stepper) stepper.ResetRoomSpeed();
        menu.PlayerDead();
    }

    protected override void AfterTeleport()
    {
        if(losFeelers) losFeelers.CheckVision(); 
    }

    public virtual void UsedReturnSpell()
    {
        StartCoroutine(BeginTownTransition());
    }

    public virtual IEnumerator BeginTownTransition()
    {
        // Waits one second, then loads the "Town" scene.
        yield return new WaitForSeconds(1f);
        Application.LoadLevel("Town");
    }
}
