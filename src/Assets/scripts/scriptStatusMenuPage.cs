/*
 * Fills a status page with the player's name, level, health, energy, experience and ether each
 * time its buttons are enabled. The player's components and the bars' sliders and captions are
 * looked up on first use and cached. EnableButtons reads the player, playerChar and playerWiz
 * fields that only GetPlayer sets, so GetPlayer must run first.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class scriptStatusMenuPage : scriptMenuPage {
	public Text playerName;
	public Transform healthIndicator;
	public Transform energyIndicator;
	public Transform xpIndicator;
	public Text etherText;
	
	private scriptPlayer player;
	private scriptCharacter playerChar;
	private scriptWizard playerWiz;
	
	private Slider healthBar;
	private Text healthCap;
	private Slider energyBar;
	private Text energyCap;
	private Slider xpBar;
	private Text xpCap;
	
	private scriptPlayer GetPlayer() {
		if(!player) {
			GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
			
			if(playerObj) {
				player = playerObj.GetComponent<scriptPlayer>();
				playerChar = playerObj.GetComponent<scriptCharacter>();
				playerWiz = playerObj.GetComponent<scriptWizard>();
			}
		}
		
		return player;
	}
	
	/// <summary>
	/// Each indicator should hold one Slider and one Text child; the first found of each is used,
	/// and the cache is keyed on healthBar alone.
	/// </summary>
	private void GetBars() {
		if(!healthBar) {
			healthBar = healthIndicator.GetComponentInChildren<Slider>();
			healthCap = healthIndicator.GetComponentInChildren<Text>();
		
			energyBar = energyIndicator.GetComponentInChildren<Slider>();
			energyCap = energyIndicator.GetComponentInChildren<Text>();
			
			xpBar = xpIndicator.GetComponentInChildren<Slider>();
			xpCap = xpIndicator.GetComponentInChildren<Text>();
		}
	}
	
	public override void EnableButtons() {
		base.EnableButtons();
		
		playerName.text = GetPlayer().GetName() + " - Level " + player.GetLevel();
		
		GetBars();
		
		healthBar.maxValue = playerChar.maxHealth;
		healthBar.value = playerChar.getHealth();
		healthCap.text = "Health: " + playerChar.getHealth() + "/" + playerChar.maxHealth;
		
		energyBar.maxValue = playerWiz.maxEnergy;
		energyBar.value = playerWiz.getEnergy();
		energyCap.text = "Energy: " + playerWiz.getEnergy() + "/" + playerWiz.maxEnergy;
		
		// The XP bar spans only the current level, e.g. 30 of 120 XP toward the next level reads
		// XP: 30/120.
		int maxXP = player.XPDifferenceToLevelUp();
		int playerXP = player.XPSinceLastLevel();
		xpBar.maxValue = maxXP;
		xpBar.value = playerXP;
		xpCap.text = "XP: " + playerXP + "/" + maxXP;
		
		etherText.text = "Ether: " + scriptPlayer.GetEther();
	}
}
