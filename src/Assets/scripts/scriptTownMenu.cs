/*
 * Runs the town screen, where the player sells inventory items for coin, buys shop stock at a
 * marked-up price, and buys upgrades with ether. UpdateItems clones template rows for each list
 * and shows the player's money. The sell, buy and upgrade methods each open a Yes/No popup. On Yes
 * they change the player's state, rebuild every list and call TurnToPage, which turns the buttons
 * back on. Update reads the "AdvanceMenu" axis to move between pages or to switch the animator
 * panel within a page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class scriptTownMenu : scriptMenu {
    /// <summary>
    /// These templates are cloned for each row, and each clone is parented to its template's
    /// parent, so the rows land in the same container as the template.
    /// </summary>
    public RectTransform SellItemOnDisplay;
    public RectTransform BuyItemOnDisplay;
    public RectTransform UpgradeOnDisplay;
    public RectTransform UpgradedOnDisplay;
    /// <summary>
    /// The shop's stock: an entry is removed once its last unit or its spell is bought.
    /// </summary>
    public List <InventoryItem> ItemsToBuy;
    public Text[] monieTrackers;
    public Text[] etherTrackers;
    private scriptPlayer player;
    /// <summary>
    /// Holds the cloned rows so the next UpdateItems can destroy them before it rebuilds.
    /// </summary>
    private List <Transform> SellList= new List <Transform>();
    private List <Transform> BuyList= new List <Transform>();
    private List <Transform> UpgradeList= new List <Transform>();
    /// <summary>
    /// Inventory items marked for a batch sale, matched by reference through Contains.
    /// </summary>
    private List <InventoryItem> SelectedItems;
    /// <summary>
    /// Buy price multiplier: an item whose getCost is 12 is bought for 60 Kip but sells back for
    /// only 12.
    /// </summary>
    private int ItemPriceHike= 5;
    /// <summary>
    /// Lets one push of the axis act only once, until the axis returns to 0.
    /// </summary>
    private bool axisStopper;

    public override void Awake() {
        player= GetComponent <scriptPlayer>();
        // Created here so the selection methods work before Start runs.
        SelectedItems= new List <InventoryItem>();
        base.Awake();
    }

    public virtual void Start() {
        // Floor and town state are reset before UpdateItems reads money, ether and inventory.
        scriptLevelCreate.ResetFloorNumber();
        scriptPlayer.TownReset();
        UpdateItems();
        TurnToPage();
    }

    public virtual void Update() {
        MenuPage previousPage= currentPage;
        if (Input.GetAxisRaw("AdvanceMenu") == 1 && !(axisStopper)) {
            // On page 0, pushing forward while ShopSell is set clears that flag instead of
            // changing page. On the Inventory page it sets TrainingBought first. Only when neither
            // case applies does the page advance.
            if ((int) currentPage == 0 && myAnimator.GetBool("ShopSell")) {
                myAnimator.SetBool("ShopSell", false);
                // Buttons come back after 0.27 seconds, because no TurnToPage happens for a panel
                // switch.
                Invoke("EnableButtons", 0.27f);
            } else if (currentPage == MenuPage.Inventory && !myAnimator.GetBool("TrainingBought")) {
                myAnimator.SetBool("TrainingBought", true);
                Invoke("EnableButtons", 0.27f);
            } else currentPage= (MenuPage)Mathf.Clamp((int)currentPage+1, 0, MenuPages.Length-1);
            axisStopper= true;
        } else if (Input.GetAxisRaw("AdvanceMenu")==-1 && !(axisStopper)) {
            if ((int) currentPage == 0 && !myAnimator.GetBool("ShopSell")) {
                myAnimator.SetBool("ShopSell", true);
                Invoke("EnableButtons", 0.27f);
            } else if (currentPage == MenuPage.Inventory && myAnimator.GetBool("TrainingBought")) {
                myAnimator.SetBool("TrainingBought", false);
                Invoke("EnableButtons", 0.27f);
            } else currentPage= (MenuPage)Mathf.Clamp(((int)currentPage-1), 0, MenuPages.Length-1);
            axisStopper= true;
        }
        if (Input.GetAxisRaw("AdvanceMenu")==0 && axisStopper) axisStopper= false;
        // Only a real page change runs TurnToPage; panel toggles do not.
        if (previousPage != currentPage) TurnToPage();
    }

    public virtual bool IsOnPage(int page) {return page==(int)currentPage;}
    public override void TurnToPage() {TurnToPage((int)currentPage);}

    /// <summary>
    /// Buttons are all disabled and then re-enabled by the coroutine, so no input lands on a page
    /// while its animation starts.
    /// </summary>
    public override void TurnToPage(int page) {
        currentPage= (MenuPage)page;
        myAnimator.SetInteger("page", page);
        DisableAllButtons();
        StartCoroutine(EnableButtonsWhenReady());
    }

    protected override System.Collections.IEnumerator EnableButtonsWhenReady() {
        yield return new WaitForSeconds(0.1f);
        // Waits one frame per pass and stops once no popup is open or after the tenth frame, so it
        // waits at most ten frames after the first 0.1 seconds.
        for (int i=1;;++i) { 
            yield return null;
            if (!anyPopups() || i >= 10) break;
        }
        // If a popup is still open, the buttons stay disabled.
        if (anyPopups()) yield break;
        MenuPages[(int)currentPage].EnableButtons();
    }

    public override void SetDetailText(int index) {
        // -1 blanks the panel with a default Item. Any other index is read from the inventory,
        // whose order matches the sell rows because each row took setIndex(SellList.Count) in
        // inventory order.
        if (index == -1) SetDetailText((InventoryItem)null);
        else SetDetailText(player.GetInventory()[index]);
    }

    public virtual void SetDetailText(InventoryItem item) {
        Item itemOnDisplay= null;
        // Catalogue entries are looked up by the item's type as an index.
        if (item != null) itemOnDisplay= ItemCatalogue.Items[(int)item.type];
        else itemOnDisplay= new Item();
        Transform detailsText = transform.Find("Store/ItemDetails/Buffer");
        detailsText.Find("Category/Text").GetComponent<Text>().text= itemOnDisplay.category;
        // A spell shows the name and description of the spell carried by the item; other
        // categories show the catalogue text.
        if (itemOnDisplay.category == "Spell") {
            Spell itemedSpell= item.spell;
            detailsText.Find("Name/Text").GetComponent<Text>().text= itemedSpell.getName();
            detailsText.Find("Description/Text").GetComponent<Text>().text= itemedSpell.getDescription();
        } else {
            detailsText.Find("Name/Text").GetComponent<Text>().text= itemOnDisplay.name;
            detailsText.Find("Description/Text").GetComponent<Text>().text= itemOnDisplay.description;
        }
    }

    public virtual void SetDetailText(Upgrade uppy) {
        Transform detailsText = transform.Find("Training/TrainingDetails/Buffer");
        // On the training panel, the Category field shows the upgrade's cost.
        detailsText.Find("Category/Text").GetComponent<Text>().text= uppy.cost.ToString();
        detailsText.Find("Name/Text").GetComponent<Text>().text= uppy.name;
        detailsText.Find("Description/Text").GetComponent<Text>().text= uppy.description;
    }

    public override void HideContextMenus() {}

    public virtual void UpdateItems() {
        ///Remove previous entries
        loading= true;
        foreach (Text monieTracker in monieTrackers)
            monieTracker.text= scriptPlayer.GetMonies() + "₭";
        foreach (Text etherTracker in etherTrackers)
            etherTracker.text= scriptPlayer.GetEther().ToString();
        foreach (Transform entry in SellList) {
            GameObject.Destroy(entry.gameObject);
        }
        SellList.Clear();
        foreach (Transform entry in BuyList) {
            GameObject.Destroy(entry.gameObject);
        }
        BuyList.Clear();
        foreach (Transform entry in UpgradeList) {
            GameObject.Destroy(entry.gameObject);
        }
        UpgradeList.Clear();
        ///Add new entries
        foreach (InventoryItem item in player.GetInventory()) {
            RectTransform menuInstance= (RectTransform)GameObject.Instantiate(SellItemOnDisplay, Vector3.one, Quaternion.identity);///Instantiate new one
            menuInstance.gameObject.SetActive(true);
            menuInstance.SetParent(SellItemOnDisplay.parent, false);
            // A count suffix is added only when count exceeds 1 and the item is not an
            // unidentified spell: three of an item read "name x3".
            menuInstance.Find("ItemName").GetComponent<Text>().text= item.getName()+
                        ((item.count > 1 && (item.type != ItemType.Spell || item.isIdentified))
                            ? " x"+item.count.ToString() : "");///Sets up all the neccessary data to display
            menuInstance.Find("ItemPrice").GetComponent<Text>().text= item.getCost()+"₭";
            menuInstance.Find("ItemIcon").GetComponent<Image>().sprite= ItemCatalogue.Items[(int)item.type].sprite;
            scriptShopMenuItem menuItem= menuInstance.GetComponent<scriptShopMenuItem>();
            menuItem.setIndex(SellList.Count);
            menuItem.NotSample();
            SellList.Add(menuInstance);///Adds new entry to list
        }
        foreach (InventoryItem item in ItemsToBuy) {
            // Init runs before getName and getCost are read for the row.
            item.Init();
            RectTransform menuInstance= (RectTransform)GameObject.Instantiate(BuyItemOnDisplay, Vector3.one, Quaternion.identity);///Instantiate new one
            menuInstance.gameObject.SetActive(true);
            menuInstance.SetParent(BuyItemOnDisplay.parent, false);
            menuInstance.Find("ItemName").GetComponent<Text>().text= item.getName()+
                        ((item.count > 1 && (item.type != ItemType.Spell || item.isIdentified))
                        ? " x"+item.count.ToString() : "");///And fills and its all out
            // The shown buy price uses the same hike as CanBuy and BuyItem.
            menuInstance.Find("ItemPrice").GetComponent<Text>().text= (item.getCost() * ItemPriceHike)+"₭";
            menuInstance.Find("ItemIcon").GetComponent<Image>().sprite= ItemCatalogue.Items[(int)item.type].sprite;
            scriptShopMenuItem menuItem= menuInstance.GetComponent<scriptShopMenuItem>();
            menuItem.setItem(item);
            menuItem.NotSample();
            // Rows the player cannot afford stay visible but cannot be selected.
            if (!(CanBuy(item))) menuInstance.GetComponent<Selectable>().interactable= false;
            BuyList.Add(menuInstance);///Adds new entry to list
        }
        foreach (Upgrade uppy in UpgradeCatalogue.U) {
            // Disabled upgrades, and those whose prerequisites the player lacks, get no row.
            if (!(uppy.enabled) || !(scriptPlayer.HasUpgrades(uppy.prerequisites)))
            {
                continue;
            }
            RectTransform prefab= null;
            // Owned upgrades use the separate UpgradedOnDisplay template.
            if (scriptPlayer.HasUpgrade(uppy.key)) prefab= UpgradedOnDisplay;
            else prefab= UpgradeOnDisplay;
            RectTransform menuInstance= (RectTransform)GameObject.Instantiate(prefab, Vector3.one, Quaternion.identity);
            menuInstance.gameObject.SetActive(true);
            menuInstance.SetParent(prefab.parent, false);
            menuInstance.Find("UpgradeName").GetComponent<Text>().text= uppy.name;
            scriptUpgradeMenuItem menuItem= menuInstance.GetComponent<scriptUpgradeMenuItem>();
            menuItem.setUpgrade(uppy);
            menuItem.NotSample();
            // The price label is filled only when the row reports itself purchasable.
            if (menuItem.purchasable)
                menuInstance.Find("UpgradePrice").GetComponent<Text>().text= uppy.cost + " Ether";
            if (!(CanBuy(uppy))) menuInstance.GetComponent<Selectable>().interactable= false;
            UpgradeList.Add(menuInstance);
        }
        // After a rebuild the detail panel starts empty.
        SetDetailText(-1);
        loading= false;
    }
    
    public virtual void AddSelectedItem(int index) {
        InventoryItem itemAtIndex= player.GetInventory()[index];
        // Adding an index that is already selected does nothing.
        if (!(SelectedItems.Contains(itemAtIndex))) SelectedItems.Add(itemAtIndex);
    }

    public virtual void RemoveSelectedItem(int index) {
        InventoryItem itemAtIndex= player.GetInventory()[index];
        if (SelectedItems.Contains(itemAtIndex)) SelectedItems.Remove(itemAtIndex);
    }

    public virtual void SellItems(int index) {
        int sellValue= 0;
        // With items selected, the total is the sum of their costs and index is ignored: costs 4
        // and 6 give 10 Kip and "these 2 items". With nothing selected, only the item at index is
        // priced.
        if (SelectedItems.Count > 0) foreach (InventoryItem item in SelectedItems) sellValue += item.getCost();
        else sellValue= player.GetInventory()[index].getCost();
        SummonPopup("Would you like to sell "+(SelectedItems.Count <= 1 ? "this item"
                    : "these "+SelectedItems.Count+" items")+" for "+sellValue+" Kip?",
                                new string[]{"Yes", "No"},
            () => {
                if (SelectedItems.Count > 0) {///Hook to sell all selected items
                    foreach (InventoryItem item in SelectedItems)
                        SellItem(item);
                    // The selection is cleared once the items leave the inventory, so it never
                    // keeps sold items.
                    SelectedItems.Clear();
                } else SellItem(player.GetInventory()[index]);
                UpdateItems();
                TurnToPage();
            },
            () => {}
        );
    }

    private void SellItem(InventoryItem item) {
        // Selling pays the base cost with no hike.
        scriptPlayer.AddMonies(item.getCost());
        player.GetInventory().Remove(item);
    }
    
    public virtual void BuyItem(InventoryItem item) {
        // Repeats the affordability check because a row's interactable state can be stale.
        if (!(CanBuy(item))) return;
        SummonPopup("Would you like to buy "+((item.type != ItemType.Spell) ? "a ":"")+item.getName()+
             " for "+(ItemPriceHike * item.getCost())+" Kip?",
                                new string[]{"Yes", "No"},
            () => {
                // The hiked price is charged by adding a negative amount.
                scriptPlayer.AddMonies(-ItemPriceHike * item.getCost());
                if (item.type == ItemType.Spell) {
                    // A spell moves whole into the inventory and is recorded as seen.
                    ItemsToBuy.Remove(item);
                    scriptPlayer.AddToSeenSpells(item.spell);
                    player.GetInventory().Add(item);
                } else {
                    // The count is checked before TakeOne, so a count of 1 removes the stock entry
                    // and hands over its last unit.
                    if (item.count == 1) ItemsToBuy.Remove(item);
                    player.GetInventory().Add(item.TakeOne());
                }
                UpdateItems();
                TurnToPage();
            },
            () => {}
        );
    }

    public virtual void BuyUpgrade(Upgrade uppy) {
        if (!(CanBuy(uppy))) return;
        SummonPopup("Would you like to buy "+uppy.name+
             " for "+uppy.cost+" Ether?",
                                new string[]{"Yes", "No"},
            () => {
                // Ether is spent before the key is added. The rebuild then shows the upgrade with
                // the owned template.
                scriptPlayer.SpendEther(uppy.cost);
                scriptPlayer.AddUpgrade(uppy.key);
                UpdateItems();
                TurnToPage();
            },
            () => {}
        );
    }

    public virtual bool CanBuy(InventoryItem item) {
        // For example, 50 Kip cannot buy an item costing 12, because 12 times 5 is 60.
        return scriptPlayer.GetMonies() >= item.getCost() * ItemPriceHike;
    }
    public virtual bool CanBuy(Upgrade uppy) {
        return scriptPlayer.GetEther() >= uppy.cost;
    }

    public virtual void HeadToTheDungeon() {
        FadeOut();
        // The fade runs for 2 seconds before Invoke calls LoadDungeon by name, so that string must
        // match the method.
        Invoke("LoadDungeon", 2);
    }

    public virtual void FadeOut() {
        myAnimator.SetTrigger("FadeOut");
    }
    
    public virtual void LoadDungeon() {
        // Loads the scene named "Generator".
        Application.LoadLevel("Generator");
    }
}
