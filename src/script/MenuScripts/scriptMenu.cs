/*
 * Runs an in-game menu with Unity UI. An Animator shows it open or closed and on a page, sliders
 * mirror health and energy, and the inventory, memorized-spell and spell-library rows are rebuilt
 * from a wizard whenever that data changes. Row actions such as use, equip, drop, memorize and
 * identify call into the wizard, then rebuild every row through UpdateItems and call TurnToPage
 * again so tab highlights and buttons refresh. Popups and prompts are tracked in PopupsList, and
 * while any exist the menu's CanvasGroup is disabled and a coroutine holds back button enabling.
 * inventoryOwner is set only by UpdateItems, so it must run before any item, spell or identify
 * action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text.RegularExpressions;

[System.Serializable]
public class scriptMenu : MonoBehaviour {
  /// <summary>
  /// Template row kept in the scene. UpdateItems clones it, activates each clone under the
  /// template's parent and calls NotSample on the clone.
  /// </summary>
  public RectTransform ItemOnDisplay;
  public RectTransform SpellOnDisplay;
  public RectTransform LibrarySpellOnDisplay;
  /// <summary>
  /// Moved to the end of its siblings during rebuilds, so rows added later to the same parent
  /// follow it.
  /// </summary>
  public RectTransform InInventoryHeader;
  
  /// <summary>
  /// The Dmg sliders only get their maxValue set in this class. Their value is never written here.
  /// </summary>
  public Slider HealthBar;
  public Slider DmgHealthBar;
  public Slider EnergyBar;
  public Slider DmgEnergyBar;
  
  /// <summary>
  /// Indexed by the integer value of MenuPage. Page turning wraps over MenuPages.Length, and
  /// DisableAllButtons reads MenuPages[0], so at least one page must be assigned.
  /// </summary>
  public scriptMenuPage[] MenuPages;
  /// <summary>
  /// Matched to MenuPages by index. Each tab needs a Text child, which HighlightTab recolours.
  /// </summary>
  public Image[] MenuTabs;
  
  protected Animator myAnimator;
  protected CanvasGroup myCanvasGroup;
  
  protected MenuPage currentPage;
  /// <summary>
  /// Null until the first UpdateItems call. Every item, spell and library action dereferences it.
  /// </summary>
  private scriptWizard inventoryOwner;
  /// <summary>
  /// The clones made by UpdateItems. All three lists are destroyed and cleared at the start of each
  /// rebuild.
  /// </summary>
  private List<Transform> ItemList;
  private List<Transform> SpellList;
  private List<Transform> LibraryList;
  /// <summary>
  /// True from construction until the first UpdateItems finishes, and again during each rebuild.
  /// </summary>
  protected bool loading;
  
  public RectTransform PopupSample;
  public RectTransform PromptSample;
  /// <summary>
  /// Popups and prompts that are open. A non-empty list keeps the menu disabled and holds back
  /// EnableButtonsWhenReady.
  /// </summary>
  protected List<Transform> PopupsList;
  
  public RectTransform DeadScreen;
  
  public GameObject[] GamePadPrompts;
  public GameObject[] KeyboardPrompts;

  
  /// <summary>
  /// Set after the spell page is opened for target selection, and cleared when a target is handed
  /// back.
  /// </summary>
  private bool isSelectingSpellAsTarget = false;
  
  /// <summary>
  /// Captured from the first tab in Awake and used to restore tabs that are not selected.
  /// </summary>
  private float tabOrigAlpha = 0;
  private Color tabTextOrigColor;
  
  /// <summary>
  /// Default state is set before Awake. The menu starts on the Status page with empty row lists and
  /// loading raised.
  /// </summary>
  public scriptMenu(){
    currentPage = MenuPage.Status;
    ItemList = new List<Transform>();
    SpellList = new List<Transform>();
    LibraryList = new List<Transform>();
    loading = true;
  }
  
  /// <summary>
  /// Starts false, so the SetKBUse(true) call in Awake passes its change check and applies the
  /// keyboard prompts once.
  /// </summary>
  protected bool KBUse;
  
  public virtual void Awake() {
    PopupsList = new List<Transform>();
    
    myAnimator = GetComponent<Animator>();
    myCanvasGroup = GetComponent<CanvasGroup>();
    if(MenuTabs.Length > 0) {
      // Only the first tab is sampled, on the assumption that all tabs share its resting alpha and
      // text colour.
      tabOrigAlpha = MenuTabs[0].color.a;
      tabTextOrigColor = MenuTabs[0].GetComponentInChildren<Text>().color;
    }
    
    // Example: KBUse is false, so SetKBUse(true) sets it, shows every KeyboardPrompts object and
    // hides every GamePadPrompts object.
    SetKBUse(true);
  }
  
  public virtual void DisplayMenu() {
    myAnimator.SetBool("open", true);
  }
  
  public virtual void HideMenu() {
    myAnimator.SetBool("open", false);
    // Once "open" is false, a pending EnableButtonsWhenReady sees the closed state and does not
    // re-enable the buttons it finds.
    DisableAllButtons();
  }
  
  public virtual void UpdateHealth(int health) {
    HealthBar.value = health;
  }
  
  public virtual void UpdateMaxHealth(int health) {
    // Health and the damage bar share one maximum so the two sliders line up.
    HealthBar.maxValue = health;
    DmgHealthBar.maxValue = health;
  }
  
  public virtual void UpdateEnergy(int energy) {
    EnergyBar.value = energy;
  }
  
  public virtual void UpdateMaxEnergy(int energy) {
    EnergyBar.maxValue = energy;
    DmgEnergyBar.maxValue = energy;
  }
  
  public virtual bool IsOnPage(MenuPage page) {
    return ( page == currentPage );
  }
  
  public virtual void TurnToPage() {
    // Re-applies the current page, refreshing its tab highlight and animator state and re-enabling
    // its buttons.
    TurnToPage( (int)currentPage );
  }
  
  public virtual void TurnToPage(int page) {
    // The int is cast straight to MenuPage and is also used as the tab index and the animator
    // "page" value.
    currentPage = (MenuPage)page;
    HighlightTab(page);
    myAnimator.SetInteger("page", page);
    
    // Every page is disabled first. Only the current page is enabled, later, by the coroutine.
    DisableAllButtons();
    StartCoroutine(EnableButtonsWhenReady());
  }
  
  public virtual void TurnPageForward() {
    // Wraps to the first page. With 4 pages, page 3 gives (3 + 1) % 4 = 0.
    TurnToPage( ((int)currentPage + 1) % MenuPages.Length );
  }
  
  public virtual void TurnPageBackward() {
    // Adding Length keeps the operand non-negative, because C#'s % keeps the sign. With 4 pages,
    // page 0 gives (0 - 1 + 4) % 4 = 3.
    TurnToPage( ((int)currentPage - 1 + MenuPages.Length) % MenuPages.Length );
  }
  
  /// <summary>
  /// The selected tab's background alpha drops to 0.1 and its text is recoloured. Every other tab
  /// gets the alpha and text colour saved in Awake.
  /// </summary>
  private void HighlightTab(int page) {
    for(int i = 0; i < MenuTabs.Length; i++) {
      Text tabText = MenuTabs[i].GetComponentInChildren<Text>();
      if(i == page) {
        Color tabColor = MenuTabs[i].color;
        tabColor.a = 0.1f;
        MenuTabs[i].color = tabColor;

        tabText.color = new Color(255, 255, 255, 255);
        
      }
      else {
        Color tabColor = MenuTabs[i].color;
        tabColor.a = tabOrigAlpha;
        MenuTabs[i].color = tabColor;
        
        tabText.color = tabTextOrigColor;
        
      }
    }
  }
  
  public virtual void DisableAllButtons() {
    for(int i = 0; i < MenuPages.Length; i++)
      MenuPages[i].DisableButtons();
    // Clears the UI selection through the first page, so nothing stays highlighted while all
    // buttons are off.
    MenuPages[0].SelectNothing();
  }
  
  public virtual void EnableButtons() {
    StartCoroutine(EnableButtonsWhenReady());
  }
  
  protected virtual IEnumerator EnableButtonsWhenReady() {
    
    // Waits at least one frame, then up to ten in total for popups to clear. With a popup still
    // open at i = 10 the loop ends anyway.
    for(int i = 1; ; i++) {
      yield return null;
      if(!anyPopups() || i >= 10) {
        break;
      }
    }
    
    // If a popup is still open after the wait, buttons stay disabled. RemovePopup re-enables the
    // CanvasGroup later, but not the page buttons.
    if(anyPopups()) yield break;
    // Skips enabling if the menu was closed during the wait.
    if(myAnimator.GetBool("open"))
      MenuPages[(int)currentPage].EnableButtons();
  }
  
  public virtual void RedetectKBUse() {
    // Any of joystick buttons 0 to 19 held switches to gamepad prompts. With none held, each call
    // switches back to keyboard prompts.
    if(Input.GetKey(KeyCode.JoystickButton0) ||
       Input.GetKey(KeyCode.JoystickButton1) ||
       Input.GetKey(KeyCode.JoystickButton2) ||
       Input.GetKey(KeyCode.JoystickButton3) ||
       Input.GetKey(KeyCode.JoystickButton4) ||
       Input.GetKey(KeyCode.JoystickButton5) ||
       Input.GetKey(KeyCode.JoystickButton6) ||
       Input.GetKey(KeyCode.JoystickButton7) ||
       Input.GetKey(KeyCode.JoystickButton8) ||
       Input.GetKey(KeyCode.JoystickButton9) ||
       Input.GetKey(KeyCode.JoystickButton10) ||
       Input.GetKey(KeyCode.JoystickButton11) ||
       Input.GetKey(KeyCode.JoystickButton12) ||
       Input.GetKey(KeyCode.JoystickButton13) ||
       Input.GetKey(KeyCode.JoystickButton14) ||
       Input.GetKey(KeyCode.JoystickButton15) ||
       Input.GetKey(KeyCode.JoystickButton16) ||
       Input.GetKey(KeyCode.JoystickButton17) ||
       Input.GetKey(KeyCode.JoystickButton18) ||
       Input.GetKey(KeyCode.JoystickButton19)
       ) {
         SetKBUse(false);
    } else {
      SetKBUse(true);
    }
  }
  
  /// <summary>
  /// Prompt objects are toggled only on an actual change, so repeated calls with the same value do
  /// nothing.
  /// </summary>
  protected virtual void SetKBUse(bool use) {
    if(KBUse != use) {
      KBUse = use;
      
      foreach(GameObject prompt in GamePadPrompts)
        prompt.SetActive(!KBUse);
      foreach(GameObject prompt in KeyboardPrompts)
        prompt.SetActive(KBUse);
    }
  }

  /*
  ------------------------------
  ---------INVENTORY------------
  ------------------------------
  */
  
  public virtual void SetDetailText(int index) {
    // Index -1 shows the fields of a default Item. Otherwise the catalogue entry is looked up by
    // the inventory item's type.
    Item itemchosen;
    if(index == -1) {
      itemchosen = new Item();
    }
    else itemchosen = ItemCatalogue.Items[ (int)inventoryOwner.getInventory()[index].type ];
    
    Transform buffer = transform.Find("InventoryMenu/ItemDetails/Buffer");
    buffer.Find("Category/Text").GetComponent<Text>().text = itemchosen.category;

    // Spell scrolls show the contained spell's own name and description instead of the catalogue's
    // generic text.
    if(itemchosen.category == "Spell") {
      Spell spell = inventoryOwner.getInventory()[index].spell;
      buffer.Find("Name/Text").GetComponent<Text>().text = spell.getName();
      buffer.Find("Description/Text").GetComponent<Text>().text = spell.getDescription();
    }
    else {
      buffer.Find("Name/Text").GetComponent<Text>().text = itemchosen.name;
      buffer.Find("Description/Text").GetComponent<Text>().text = itemchosen.description;
    }
  }
  
  public virtual void HideContextMenus() {
    // Only inventory rows are closed here. Spell and library rows have their own Hide methods
    // below.
    foreach(Transform tr in ItemList) {
      tr.GetComponent<scriptInventoryMenuItem>().HideContextMenu();
    }
  }
  
  
  /// <summary>
  /// Rebuilds every row from scratch. Old clones are destroyed, then memorized spells, inventory
  /// items (with spell rows for spell items) and library names are re-cloned in list order, and
  /// finally the detail panels are reset.
  /// </summary>
  public virtual void UpdateItems(scriptWizard wizard) {
    loading = true;
    
    inventoryOwner = wizard;
    List<InventoryItem> inventory = inventoryOwner.getInventory();
    List<Spell> memorizedSpells = inventoryOwner.getMemorizedSpells();
    List<string> libraryList = scriptPlayer.seenSpells;
    
    // Destroy is deferred to the end of the frame, but clearing the lists at once means the new
    // rows' indices start from 0.
    foreach(Transform tr in LibraryList)
      Destroy(tr.gameObject);
    LibraryList.Clear();
    
    foreach(Transform tr in SpellList)
      Destroy(tr.gameObject);
    SpellList.Clear();
    
    foreach(Transform tr in ItemList)
      Destroy(tr.gameObject);
    ItemList.Clear();
    
    // Spells in memory
    foreach(Spell spell in memorizedSpells) {
      // Vector3.one is only a spawn position. SetParent with worldPositionStays false makes the
      // clone keep the template's local layout.
      RectTransform spellUI = (RectTransform)GameObject.Instantiate(SpellOnDisplay, Vector3.one, Quaternion.identity);
      spellUI.gameObject.SetActive(true);
      spellUI.SetParent(SpellOnDisplay.parent, false);
      spellUI.Find("SpellName").GetComponent<Text>().text = spell.getName();
      
      scriptSpellMenuItem spellMenuUI = spellUI.GetComponent<scriptSpellMenuItem>();
      // For memorized spells, SpellList.Count at this point equals the spell's index in
      // getMemorizedSpells.
      spellMenuUI.setVars(SpellList.Count, true);
      
      // Marked equipped only when both the index and the in-memory flag match the wizard's
      // selection.
      if(inventoryOwner.getSelectedSpellIndex() == SpellList.Count && inventoryOwner.getSelectedSpellInMemory())
        spellMenuUI.setAsEquipped();
      
      spellMenuUI.HideMemorize();
      spellMenuUI.NotSample();
      
      SpellList.Add(spellUI);
    }
    
    InInventoryHeader.SetAsLastSibling();
    
    // Inventory Items
    foreach(InventoryItem item in inventory) {

      // Spell items get a row on the spell page as well as an inventory row.
      if(item.type == ItemType.Spell) {
        RectTransform spellUI = (RectTransform)GameObject.Instantiate(SpellOnDisplay, Vector3.one, Quaternion.identity);
        spellUI.gameObject.SetActive(true);
        spellUI.SetParent(SpellOnDisplay.parent, false);
        spellUI.Find("SpellName").GetComponent<Text>().text = item.getName();
        
        scriptSpellMenuItem spellMenuUI = spellUI.GetComponent<scriptSpellMenuItem>();
        // Spell rows from inventory carry the inventory index (ItemList.Count), not their position
        // in SpellList, so actions reach the right inventory entry.
        spellMenuUI.setVars(ItemList.Count, false);
        
        if(inventoryOwner.getSelectedSpellIndex() == ItemList.Count && !inventoryOwner.getSelectedSpellInMemory())
          spellMenuUI.setAsEquipped();

        spellMenuUI.NotSample();
        SpellList.Add(spellUI);
      }

      RectTransform itemUI = (RectTransform)GameObject.Instantiate(ItemOnDisplay, Vector3.one, Quaternion.identity);
      itemUI.gameObject.SetActive(true);
      itemUI.SetParent(ItemOnDisplay.parent, false);
      
      itemUI.Find("ItemName").GetComponent<Text>().text = item.getName();
      itemUI.Find("ItemIcon").GetComponent<Image>().sprite = ItemCatalogue.Items[(int)item.type].sprite;
      scriptInventoryMenuItem itemMenuUI = itemUI.GetComponent<scriptInventoryMenuItem>();
      itemMenuUI.setIndex(ItemList.Count);
      // The flags are use, equip and drop, in that order. Equip and drop are switched off for the
      // inventory spell that is currently selected.
      itemMenuUI.SetButtons( new bool[] { item.CanBeUsed() ,
                              (item.CanBeEquipped() &&
                                !(inventoryOwner.getSelectedSpellIndex() == ItemList.Count && !inventoryOwner.getSelectedSpellInMemory()) ),
                              (item.CanBeDropped() &&
                                !(inventoryOwner.getSelectedSpellIndex() == ItemList.Count && !inventoryOwner.getSelectedSpellInMemory())) } );
      itemMenuUI.NotSample();
      ItemList.Add(itemUI);
    }
    
    // Spell Library
    foreach(string name in libraryList) {
      RectTransform spellUI = (RectTransform)GameObject.Instantiate(LibrarySpellOnDisplay, Vector3.one, Quaternion.identity);
      spellUI.gameObject.SetActive(true);
      spellUI.SetParent(LibrarySpellOnDisplay.parent, false);
      spellUI.Find("LibraryName").GetComponent<Text>().text = name;
      // Shows the ancient name next to the player-assigned Name component, which may be empty.
      spellUI.Find("LibraryCustomName").GetComponent<Text>().text = Spell.identified[name][SpellComponent.Name];
      
      scriptLibraryMenuItem libraryMenuUI = spellUI.GetComponent<scriptLibraryMenuItem>();
      libraryMenuUI.setIndex(LibraryList.Count);
      libraryMenuUI.SetSpellName(name);
      libraryMenuUI.NotSample();
      
      LibraryList.Add(spellUI);
    }
    
    // Index -1 clears both detail panels. The library panel starts on the first seen spell when
    // there is one.
    SetDetailText(-1);
    SetSpellDetailText(-1, false);
    if(libraryList.Count > 0)
      SetLibraryDetailText(libraryList[0]);

    loading = false;
  }
  
  public virtual void UseItem(int index) {
    // On a true result the wizard leaves the menu for its casting stage. Nothing is rebuilt,
    // because the menu is being left.
    if(inventoryOwner.UseItem(index)) { // Clicked an item
      inventoryOwner.ForceCastingStage();
      inventoryOwner.ContinueFromMenu();
    }
    else {                              // Used an item that required choosing
      // Using the item changed the inventory, so rows are rebuilt and the page is re-entered.
      UpdateItems(inventoryOwner);
      TurnToPage( (int)currentPage );
    }
  }
  
  public virtual void EquipItem(int index) {
    // Always treated as an inventory selection (isFromMemory false). The rebuild then moves the
    // equipped marker and locks equip and drop for that item.
    inventoryOwner.SelectSpell(index, false);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }
  
  public virtual void DropItem(int index) {
    inventoryOwner.DropItem(index);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }

  /*
  ------------------------------
  ---------SPELLLIST------------
  ------------------------------
  */
  
  public virtual void SetSpellDetailText(int index, bool isFromMemory) {
    // Memorized spells show their energy cost, for example "5 Energy". Inventory spells show
    // charges, for example "3 charges", or "? charges" until identified.
    Spell spellchosen;
    string subtext;
    Transform buffer = transform.Find("SpellSelectMenu/SpellDetails/Buffer");
    if(index == -1) {
      buffer.Find("Name/Text").GetComponent<Text>().text = string.Empty;
      buffer.Find("Category/Text").GetComponent<Text>().text = string.Empty;
      buffer.Find("Description/Text").GetComponent<Text>().text = string.Empty;
    }
    else {
      if(isFromMemory) {
        spellchosen = inventoryOwner.getMemorizedSpells()[index];
        subtext = spellchosen.getEnergyCost() + " Energy";
      }
      else {
        spellchosen = inventoryOwner.getInventory()[index].spell;
        // The (object) cast gives both branches of the conditional a common type, so the int count
        // and the string "?" can mix.
        subtext = ( inventoryOwner.getInventory()[index].isIdentified ?
                    (object)inventoryOwner.getInventory()[index].count : "?" ) + " charges";
      }
      
      buffer.Find("Name/Text").GetComponent<Text>().text = spellchosen.getName();
      buffer.Find("Category/Text").GetComponent<Text>().text = subtext;
      buffer.Find("Description/Text").GetComponent<Text>().text = spellchosen.getDescription();
    }
  }
  
  public virtual void HideSpellContextMenus() {
    foreach(Transform tr in SpellList) {
      tr.GetComponent<scriptSpellMenuItem>().HideContextMenu();
    }
  }
  
  public virtual void UseSpell(int index, bool isFromMemory) {
    // When CastSpell returns false the menu stays as it is and nothing is rebuilt.
    if(inventoryOwner.CastSpell(index, isFromMemory)) { // Clicked an item
      inventoryOwner.ForceCastingStage();
      inventoryOwner.ContinueFromMenu();
    }
  }
  
  public virtual void EquipSpell(int index, bool isFromMemory) {
    // Unlike EquipItem, the caller says whether the index points into memory or into the
    // inventory.
    inventoryOwner.SelectSpell(index, isFromMemory);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }
  
  public virtual void MemorizeSpell(int index) {
    // The memorized list changes, so the rebuild renumbers every spell row.
    inventoryOwner.MemorizeInventorySpell(index);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }

  public virtual void SelfIdentifySpell(int index, bool isFromMemory, SpellComponent component, string idVal) {
    // Resolves the spell from its index and source, then goes through the Spell overload.
    SelfIdentifySpell( inventoryOwner.getSpell(index, isFromMemory), component, idVal );
  }

  public virtual void SelfIdentifySpell(Spell spell, SpellComponent component, string idVal) {
    // Identifies a single component on this spell instance with the value the player chose.
    spell.Identify(component, idVal);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }

  public virtual void SelfIdentifySpell(string spellName, SpellComponent component, string idVal) {
    // Static form keyed by ancient name, used from library rows where no Spell instance is at
    // hand.
    Spell.Identify(spellName, component, idVal);
    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }

  public virtual void IdentifySpell(int index, bool isFromMemory) {
    Spell spell = inventoryOwner.getSpell(index, isFromMemory);
    spell.Identify(); // override all
    
    // Only inventory entries carry isIdentified. Setting it makes the charge count visible instead
    // of "?".
    if(!isFromMemory)
      inventoryOwner.getInventory()[index].isIdentified = true;

    UpdateItems(inventoryOwner);
    TurnToPage( (int)currentPage );
  }
  
  public virtual void SelectSpellAsTarget() {
    // Opens the menu and moves to the spell page before raising the flag, so spell rows can hand
    // their choice back through the overload below.
    DisplayMenu();
    UpdateItems(inventoryOwner);
    TurnToPage((int)MenuPage.SpellSelect);
    isSelectingSpellAsTarget = true;
  }

  public virtual bool IsSelectingSpellAsTarget() {
    return isSelectingSpellAsTarget;
  }
  
  public virtual void SelectSpellAsTarget(GameObject target) {
    isSelectingSpellAsTarget = false;
    // The chosen spell row is passed as a single target with an empty position array.
    inventoryOwner.AfterSelectCallback(new GameObject[] { target }, new Vector3[0]);
  }
  
  /*
  ------------------------------
  -----------LIBRARY------------
  ------------------------------
  */
  
  public virtual void SetLibraryDetailText(string spellName) {
    Transform buffer = transform.Find("SpellLibraryMenu/LibraryDetails/Buffer");
    
    // Each component of the named spell maps to its identified text. An empty string means not yet
    // identified.
    Dictionary<SpellComponent, string> spell = Spell.identified[spellName];
    if(spell != null) {
      // Falls back to the ancient name when the player has not named the spell.
      buffer.Find("Name/Text").GetComponent<Text>().text = spell[SpellComponent.Name] != string.Empty ?  spell[SpellComponent.Name] : spellName;
      buffer.Find("Description/Text").GetComponent<Text>().text = getLibraryDescription(spellName, spell);
    }
    else {
      buffer.Find("Name/Text").GetComponent<Text>().text = string.Empty;
      buffer.Find("Description/Text").GetComponent<Text>().text = string.Empty;
    }
  }
  
  public virtual void HideLibraryContextMenus() {
    foreach(Transform tr in LibraryList) {
      tr.GetComponent<scriptLibraryMenuItem>().HideContextMenu();
    }
  }
  
  private string getLibraryDescription(string spellname, Dictionary<SpellComponent, string> spell) {
    // Lists every SpellComponent in enum order. Empty values show "?", except Name, which is left
    // out when empty.
    string descr = "Ancient Name: " + spellname + "\n";
    System.Array svalues = System.Enum.GetValues(typeof(SpellComponent));
    foreach (SpellComponent sc in svalues) {
      if(spell[sc] != string.Empty) {
        // The regex puts a space before each capital that is not at a word start, so a name like
        // "AreaOfEffect" prints as "Area Of Effect".
        descr += Regex.Replace(System.Enum.GetName(typeof(SpellComponent), sc), "(\\B[A-Z])", " $1") +
                    ": " + spell[sc] + "\n";
      }
      else if(sc != SpellComponent.Name) {
        descr += Regex.Replace(System.Enum.GetName(typeof(SpellComponent), sc), "(\\B[A-Z])", " $1") +
                    ": ?\n";
      }
    }
    return descr;
  }
  
  /*
  --------------------------------
  -------------POPUPS-------------
  --------------------------------
  */
  
  public virtual void SummonPopup(string title, string[] options, Boo.Lang.ICallable[] callbacks) {
    // Cloned from the sample and parented beside it. The clone is tracked in PopupsList until
    // RemovePopup is called.
    RectTransform popupUI = (RectTransform)GameObject.Instantiate(PopupSample, Vector3.one, Quaternion.identity);
    popupUI.gameObject.SetActive(true);
    popupUI.SetParent(PopupSample.parent, false);
    
    Transform popuptitle = popupUI.Find("PopupTitle");
    popuptitle.GetComponent<Text>().text = title;
    
    PopupsList.Add(popupUI);
    
    Transform popupbuttonsample = popupUI.Find("Buttons/PopupButton");
    // The clone's own sample button serves as the first option, so only options 1 to n-1 need new
    // clones.
    List<Transform> popupbuttons = new List<Transform>(new Transform[] { popupbuttonsample });
    for(int i = 1; i < options.Length; i++) {
      popupbuttons.Add((Transform)GameObject.Instantiate(popupbuttonsample, Vector3.one, Quaternion.identity));
      popupbuttons[i].SetParent(popupbuttonsample.parent, false);
    }
    
    for(int i = 0; i < options.Length; i++) {
      scriptPopupButton popupButtonScript = popupbuttons[i].GetComponent<scriptPopupButton>();
      if(popupButtonScript) {
        popupButtonScript.setName( options[i] );
        // Options without a matching callback still get a button, with only a console warning.
        if(callbacks.Length > i)
          popupButtonScript.setCallback( callbacks[i] );
        else
          print("Not enough callbacks provided for the popup buttons!");
      }
      else
        print("This popup button has no script...");
    }
    
    // Focuses the first button so keyboard or gamepad navigation starts there. Even with no
    // options the sample button exists and gets focus.
    popupbuttons[0].GetComponent<Selectable>().Select();
    
    // Disables the whole menu CanvasGroup until the last popup is removed.
    DisableMenu();
  }
  
  public virtual void SummonPopup(string title, string[] options, params System.Action[] callbacks) {
    // Wraps each Action as an ICallable, keeping the order of options and callbacks.
    Boo.Lang.ICallable[] callables = new Boo.Lang.ICallable[callbacks.Length];
    for(int i = 0; i < callbacks.Length; i++)
      callables[i] = new CallableAction(callbacks[i]);
    SummonPopup(title, options, callables);
  }
  
  public virtual void SummonPrompt(string title, string defaultVal, System.Action<string> callback) {
    // PromptCallback turns the entered string back into an Action<string> call.
    SummonPrompt(title, defaultVal, new PromptCallback(callback));
  }
  
  public virtual void SummonPrompt(string title, string defaultVal, Boo.Lang.ICallable callback) {
    
    RectTransform popupUI = (RectTransform)GameObject.Instantiate(PromptSample, Vector3.one, Quaternion.identity);
    popupUI.gameObject.SetActive(true);
    popupUI.SetParent(PromptSample.parent, false);
    
    Transform popuptitle = popupUI.Find("PromptTitle");
    popuptitle.GetComponent<Text>().text = title;
    
    PopupsList.Add(popupUI);
    
    InputField popupinput = popupUI.Find("PromptInput").GetComponent<InputField>();
    popupinput.text = defaultVal;
    Transform popupOKbutton = popupUI.Find("Buttons/PromptOkButton");
    scriptPopupButton popupOKScript = popupOKbutton.GetComponent<scriptPopupButton>();
    // The lambda reads popupinput.text when OK is pressed, not when the prompt is built, so the
    // callback gets the text the player edited.
    if(popupOKScript)
      popupOKScript.setCallback( new PopupCallback(() => callback.Call(new object[] { popupinput.text })) );
    else
      print("This popup button has no script...");
    
    // The input field gets focus first so typing can start at once.
    popupUI.Find("PromptInput").GetComponent<Selectable>().Select();
    
    DisableMenu();
  }
  
  public virtual void RemovePopup(Transform poppy) {
    // Only removes tracking. Once the count reaches zero the menu becomes interactive again.
    PopupsList.Remove(poppy);
    if(!anyPopups())
      EnableMenu();
  }
  
  public virtual bool anyPopups() {
    return PopupsList.Count > 0;
  }
  
  public virtual void EnableMenu() {
    // Turns input and raycast blocking back on together, undoing DisableMenu.
    myCanvasGroup.interactable = true;
    myCanvasGroup.blocksRaycasts = true;
  }
  
  public virtual void DisableMenu() {
    myCanvasGroup.interactable = false;
    myCanvasGroup.blocksRaycasts = false;
  }
  
  public virtual void PlayerDead() {
    // Nothing happens without a DeadScreen. With one, the "isDead" animation is set if it has an
    // Animator, and the prompt follows.
    if(DeadScreen) {
      Animator animator = DeadScreen.GetComponent<Animator>();
      if(animator)
        animator.SetBool("isDead", true);
      // Invoke looks the method up by name after 5 seconds, so renaming PromptStartScreen would
      // silently stop the prompt.
      Invoke("PromptStartScreen", 5);
    }
  }
  
  private void PromptStartScreen() {
    // A single OK button loads the "StartScreen" scene. The lambda returns null to fit
    // Func<object>.
    SummonPopup("Return to Start Screen?", new string[] { "OK" }, new Boo.Lang.ICallable[] { new PopupCallback(() => { Application.LoadLevel("StartScreen"); return null; }) } );
  }
	
  public virtual void Main () {}

  /// <summary>
  /// Adapts an Action&lt;string&gt; to ICallable by passing the first argument as a string. Call
  /// always returns null.
  /// </summary>
  private class PromptCallback : Boo.Lang.ICallable {
    private System.Action<string> action;

    public PromptCallback(System.Action<string> action) {
      this.action = action;
    }

    public object Call(object[] args) {
      action((string)args[0]);
      return null;
    }
  }

  /// <summary>
  /// Adapts a Func&lt;object&gt; to ICallable. The arguments are ignored and the func's result is
  /// returned.
  /// </summary>
  private class PopupCallback : Boo.Lang.ICallable {
    private System.Func<object> action;

    public PopupCallback(System.Func<object> action) {
      this.action = action;
    }

    public object Call(object[] args) {
      return action();
    }
  }
}
