using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class scriptStepper : MonoBehaviour {
	public float roomSpeed = 3f;
	public scriptMenu menu;
	public scriptLogWindow logger;
	
	private GameState gameState = GameState.Building;//Controls the current GameState
	private List<scriptActiveObject> allMovingParts = new List<scriptActiveObject>();//A list of all objects registered with this stepper
	private float step;//A step equal to 0 or an integer means "tick", a value in between to Integers means "move"
	private StepStage stepStage = StepStage.Deciding;//The state/stage of the global turn (steps -> tick -> cast -> etc)
	private scriptActiveObject currentLock;//A lock to give to an enemy when we need to go frame by frame
	private bool waitingForMoveEnd;
	private scriptLevelCreate levelCreator;
	
	private float startRoomSpeed;

	// Use this for initialization
	public virtual void Start () {
		levelCreator = GetComponent<scriptLevelCreate>();
		
		ResetStepper();
		
		startRoomSpeed = roomSpeed;
	}
	
	/// <summary>
	/// This holds the lowest pending stage (as enum integers) seen in this frame's scans and is
	/// reset to Error each frame. Once it differs from the current stage, later scans that frame
	/// skip the loop and the stage advances.
	/// </summary>
	StepStage earliestPendingFound = StepStage.Error;
	
	public virtual void LateUpdate () {
		if(getGameState() == GameState.Playing) {
			earliestPendingFound = StepStage.Error;
			
			//If we're in a moving stage
			if(stepStage == StepStage.Moving && !waitingForMoveEnd) {
				//Get the current ceiled step
				float newStep = Mathf.Ceil(step);
				
				//If we are just equal to the step, we need to add 1
				//This will make sure that we complete a step from X to X + 1
				if(newStep == step)
					newStep += 1;
				
				//Clamp our step to the max of the ceiled step
				step = Mathf.Min(step+(Time.deltaTime*roomSpeed), newStep);
				
				//If we hit our max step, advance the step stage
				//but we can't until we get the OK
				//from all characters
				if(step == newStep) {
					// step now sits exactly on an integer. Movement stays stopped until Casting
					// hands over to Ticks and clears this flag.
					waitingForMoveEnd = true;
					AdvanceIfNoObjectsPending();
				}
			} else {
				// Non-moving stages advance as soon as nothing is pending on them.
				AdvanceIfNoObjectsPending();
			}
		} else if(getGameState() == GameState.Building) {
			if(levelCreator.getState() == LevelCreatorState.Finished) {
				AddLog("Now entering floor " + scriptLevelCreate.getFloorNumber() + "!");
				setGameState(GameState.Playing);
			}
		}
	}
	
    public virtual GameState getGameState() {
		return gameState;
	}

    public virtual void setGameState(GameState newState) {
		// Repeating the current state does nothing, so menus aren't shown or hidden again.
		if(newState != gameState) {
			gameState = newState;
			switch(newState) {
				case GameState.InMenu:
					if(menu)
						menu.DisplayMenu();
					
					break;
				case GameState.Playing:
					if(menu)
						menu.HideMenu();
					
					break;
				case GameState.Paused:
					if(menu)
						menu.HideMenu();
					
					break;
				case GameState.SelectingTarget:
				case GameState.SelectingTargetArea:
				case GameState.SpellTraveling:
					if(menu)
						menu.HideMenu();
					
					break;
				case GameState.Dying:

					break;
				case GameState.SelectingSpellAsTarget:
					if(menu)
						menu.SelectSpellAsTarget();
					
					break;
			}
		}
	}
	
	//This is for the momentary state changes, some of which return to Playing immediately
	//like taking an item, so after a momentary state change we call this function
	//instead of calling setGameState directly
	//This however is overridden by any changes to temporary game states
	public virtual void setGameStatePlaying() {
		if(gameState != GameState.SelectingSpellAsTarget) {
			setGameState(GameState.Playing);
		}
	}

    public virtual StepStage getStepStage() {
		return stepStage;
	}
	
	/// <summary>
	/// The cycle runs Ticks → Deciding → PlayerCasting → ReactToPlayerCasting → Moving → Casting →
	/// Ticks. Stages with nothing pending chain through recursively. The chain stops at Ticks, so
	/// the next turn begins on a later frame.
	/// </summary>
	private void AdvanceStepStage() {
		if(stepStage == StepStage.Ticks)
			stepStage = StepStage.Deciding;
		else if(stepStage == StepStage.Deciding)
			stepStage = StepStage.PlayerCasting;
		else if(stepStage == StepStage.PlayerCasting)
			stepStage = StepStage.ReactToPlayerCasting;
		else if(stepStage == StepStage.ReactToPlayerCasting)
			stepStage = StepStage.Moving;
		else if(stepStage == StepStage.Moving)
			stepStage = StepStage.Casting;
		else if(stepStage == StepStage.Casting) {
			stepStage = StepStage.Ticks;
			// Ending the turn clears the move wait, resets every object's pending stage and
			// catches up its step.
			waitingForMoveEnd = false;
			ResetAllPending();
			
			if(levelCreator)
				levelCreator.ConsiderSpawningEnemies();
		}
		
		//If we have no movers, keep advancing the stage
		if(stepStage != StepStage.Ticks)
			AdvanceIfNoObjectsPending();
	}

    public virtual void ResetStepper() {
		step = 0;
	}

    public virtual float getStep() {
		return step;
	}
	
    public virtual void setRoomSpeed(int spd) {
		roomSpeed = spd;
	}
    public virtual void ResetRoomSpeed()  {
		roomSpeed = startRoomSpeed;
	}

    public virtual void Register(scriptActiveObject ao) {
		allMovingParts.Add(ao);
	}
	
    public virtual void Unregister(scriptActiveObject ao) {
		allMovingParts.Remove(ao);
	}
	
	/// <summary>
	/// Objects pending on the current stage block the advance. In Deciding or Ticks, the first one
	/// found ends the scan.
	/// </summary>
	private void AdvanceIfNoObjectsPending() {
		bool allObjectsReady = true;
		List<scriptActiveObject> toRemove = new List<scriptActiveObject>();
		
		if(earliestPendingFound == StepStage.Error || earliestPendingFound == stepStage) {
			foreach(scriptActiveObject mp in allMovingParts) {
				// Removal waits until after the loop, because changing the list inside foreach
				// throws.
				if(!mp.enabled) {
					toRemove.Add(mp);
					continue;
				}
				
				earliestPendingFound = (StepStage)Mathf.Min((int)mp.getPending(), (int)earliestPendingFound);
				
				if(mp.getPending() == stepStage) {
					allObjectsReady = false;
					if(stepStage == StepStage.Deciding || stepStage == StepStage.Ticks) {
						break;
					}
				} else if(mp.getPending() == StepStage.Ticks || (mp.getPending() == StepStage.Deciding && stepStage != StepStage.Ticks)) {
					allObjectsReady = false;
					stepStage = mp.getPending();
					
					break;
				}
			}
		}
		
		foreach(scriptActiveObject mp in toRemove) {
			Unregister(mp);
		}
		
		if(allObjectsReady)
			AdvanceStepStage();
	}
	
	private void ResetAllPending() {
		foreach(scriptActiveObject mp in allMovingParts) {
			mp.ResetPending();
			mp.CatchUpStep();
		}
	}

	public virtual void AddLog(string str){
		// Empty strings are dropped. Without a logger, messages go to the console.
		if(logger && !string.IsNullOrEmpty(str))
			logger.AddLog(str);
		else if(!string.IsNullOrEmpty(str))
			print (str);
	}
	
	public virtual void AddLogs(List<string> strs){
		foreach(string str in strs) {
			if(logger && !string.IsNullOrEmpty(str))
				logger.AddLog(str);
			else if(!string.IsNullOrEmpty(str))
				print (str);
		}
	}
	
	public virtual bool ObtainLock(scriptActiveObject locker) {
		// The holder may re-obtain the lock. A destroyed holder tests as false, so its lock counts
		// as free.
		if(!currentLock || currentLock == locker) {
			currentLock = locker;
			return true;
		}
		
		return false;
	}
	
	public virtual void ReleaseLock(scriptActiveObject locker) {
		// Only the current holder can release the lock.
		if(currentLock == locker)
			currentLock = null;
	}

	public virtual void Main () {}
}
