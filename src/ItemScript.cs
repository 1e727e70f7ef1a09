/*
 * Makes drawer items draggable and combines them when dropped on something. OnMouseDown raises
 * this item above the others and records where the cursor grabbed it, and OnMouseDrag follows the
 * cursor. OnMouseUp checks what lies under the cursor against every pair in the Combinations
 * asset, in either order. An outcome with newItem replaces both items with the new one; otherwise
 * the outcome's action string triggers a scene effect. The static repos counter, shared by all
 * items, makes Update reposition the drawer over the next frames.
 */
using UnityEngine;

public class ItemScript : MonoBehaviour
{

    public Vector3 originalPos;
    float offsetX;
    float offsetY;
    bool closed;
    Combinations c;
    Inventory inv;

    // Start is called before the first frame update
    void Start()
    {
        inv = FindObjectOfType<Inventory>();

        // Loads the asset named "Combinations" from a Resources folder.
        c = Resources.Load("Combinations") as Combinations;
        originalPos = transform.position;
    }

    private void OnMouseDown()
    {
        // The collider stays off during the drag so the drop raycast hits what lies under the
        // item, not the item itself.
        GetComponent<BoxCollider2D>().enabled = false;

        GameObject[] drawerItems = GameObject.FindGameObjectsWithTag("ITEM IN DRAWER");
        for (int i = 0; i < drawerItems.Length; i++)
        {
            if (drawerItems[i].gameObject == gameObject)
            {
                    // Sorting order 2001 against 2000 draws the held item above the other drawer
                    // items.
                    drawerItems[i].GetComponent<SpriteRenderer>().sortingOrder = 2001;
            }
            else
            {
                    drawerItems[i].GetComponent<SpriteRenderer>().sortingOrder = 2000;
            }
        }

        originalPos = transform.position;

        
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 10f;
        // The offset keeps the grab point under the cursor instead of snapping the item's centre
        // to it.
        offsetX = transform.position.x - Camera.main.ScreenToWorldPoint(mousePosition).x;
        offsetY = transform.position.y - Camera.main.ScreenToWorldPoint(mousePosition).y;




    }

    void OnMouseDrag()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 10f;

        
        transform.position = new Vector3(Camera.main.ScreenToWorldPoint(mousePosition).x + offsetX,
                    Camera.main.ScreenToWorldPoint(mousePosition).y + offsetY, transform.position.z);

    }

    public void removeAllPopups()
    {
        GameObject[] popups = GameObject.FindGameObjectsWithTag("Popup");
        for (int i = 0; i < popups.Length; i++)
        {
            Destroy(popups[i]);
        }
    }

    private void OnMouseUp()
    {
        closed = false;
        // A raycast with zero direction acts as a point test at the cursor.
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        if (hit.collider != null)
        {
            for (int i = 0; i < c.nodes.Count; i++)
            {

                
                    //Case Item (1) + Item(2)
                    //Item (2) + item (1)
                    if (c.nodes[i].Combination.Outcome.newItem != null)
                    {
                        
                        if (c.nodes[i].Combination.FirstItem == gameObject.name && c.nodes[i].Combination.SecondItem == hit.collider.gameObject.name ||
                        c.nodes[i].Combination.FirstItem == hit.collider.gameObject.name && c.nodes[i].Combination.SecondItem == gameObject.name)
                        {
                            // Both items are removed first. If the outcome prefab is already in
                            // Items, compared by reference, nothing is added and the drawer is
                            // only repositioned.
                            inv.destroyItem(gameObject.name);
                            inv.destroyItem(hit.collider.gameObject.name);
                            for (int k = 0; k < inv.Items.Count; k++)
                            {

                                if (inv.Items[k] == c.nodes[i].Combination.Outcome.newItem)
                                {
                                    GetComponent<BoxCollider2D>().enabled = true;
                                    FindObjectOfType<DrawerScript>().Reposition();
                                    return;
                                }
                            }
                            removeAllPopups();
                            inv.Items.Add(c.nodes[i].Combination.Outcome.newItem);
                            FindObjectOfType<DrawerScript>().AddItem(c.nodes[i].Combination.Outcome.newItem, true);
                            FindObjectOfType<Alert>().Text.text = "" + c.nodes[i].Combination.Outcome.newItem.name + " added to inventory.";
                            FindObjectOfType<Alert>().Play();
                            // Each Update that sees a negative value repositions and increments
                            // the shared counter, so -3 gives three Reposition calls in total
                            // across all items before it reaches 0.
                            repos = -3;
                            inv.saveItems();
                            return;
                        }
                    }
                //Case Item (1) + Object (2) with an action
                    else if ((c.nodes[i].Combination.FirstItem == gameObject.name && c.nodes[i].Combination.SecondItem == hit.collider.gameObject.name ||
                        c.nodes[i].Combination.FirstItem == hit.collider.gameObject.name && c.nodes[i].Combination.SecondItem == gameObject.name))
                    {
                        // "Beer" sets the tutorial animator's done2, uses up the item, shows the
                        // drink, and stores drinkPlaced = 1.
                        if (c.nodes[i].Combination.Outcome.action == "Beer")
                        {
                            FindObjectOfType<BackClam>().tut.GetComponent<Animator>().SetBool("done2",true);
                            inv.destroyItem(gameObject.name);
                            removeAllPopups();
                            repos = -3;
                            FindObjectOfType<BackClam>().drink.SetActive(true);
                            PlayerPrefs.SetInt("drinkPlaced", 1) ;
                            inv.saveItems();
                        }
                        // "BookKnot" and "KnifeKnot" keep the item, reposition the drawer and move
                        // to the knot.
                        if (c.nodes[i].Combination.Outcome.action == "BookKnot")
                        {
                            repositionItem();
                            FindObjectOfType<NightBuildingClam>().gotoKnot();
                        }
                        if (c.nodes[i].Combination.Outcome.action == "KnifeKnot")
                        {
                            repositionItem();
                            FindObjectOfType<NightBuildingClam>().gotoKnot();
                        }
                    // "Light On Fire" applies only when the target is tagged "EXAMINE". It uses up
                    // the item, hides the tutorial, starts the drink's Burning animation, shows
                    // its first child and removes the exit interactable.
                    if(c.nodes[i].Combination.Outcome.action == "Light On Fire" && hit.collider.gameObject.tag == "EXAMINE")
                    {
                        inv.destroyItem(gameObject.name);
                        removeAllPopups();
                        repos = -3;
                        BackClam b = FindObjectOfType<BackClam>();
                        b.tut.SetActive(false);
                        b.drink.GetComponent<Animator>().SetBool("Burning", true);
                        b.drink.transform.GetChild(0).gameObject.SetActive(true);
                        b.removeExitInteractable();
                        inv.saveItems();
                        
                    }
                }
            }

        }
        // Every path that doesn't return ends here, turning the collider back on and sending the
        // item back to its drawer slot.
        GetComponent<BoxCollider2D>().enabled = true;
        FindObjectOfType<DrawerScript>().Reposition();
    }

    public void repositionItem()
    {
        FindObjectOfType<DrawerScript>().Reposition();
    }

    // Update is called once per frame
    static int repos = 1;
    void Update()
    {
        if (repos < 0)
        {
            FindObjectOfType<DrawerScript>().Reposition();
            repos++;
        }
        // Dragging below y = -1 toggles the drawer once per drag, because OnMouseUp clears closed
        // again.
        if (transform.position.y < -1 && !closed)
        {
            FindObjectOfType<DrawerScript>().CloseOrOpen();
            closed = true;
        }
    }
}
