/*
 * Keeps the player's held item prefabs in Items and stores them in PlayerPrefs under "SavedItems"
 * as space-separated indexes into SaveItemList. When a DrawerScript exists, Start loads the saved
 * indexes into Items, puts each item in the drawer, and saves again. One Inventory object is kept
 * across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    public List<GameObject> Items;
    public List<GameObject> SaveItemList;
    DrawerScript drawer;

    // Start is called before the first frame update
    void Start()
    {

        if (FindObjectOfType<DrawerScript>() != null)
        {
            drawer = FindObjectOfType<DrawerScript>();
            addSavedItems();
            initiateItems();
        }

        // The count includes this object, so more than one means another Inventory already exists
        // and this one is destroyed.
        GameObject [] inventories = GameObject.FindGameObjectsWithTag("Inventory");
        if (inventories.Length > 1)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    public void saveItems()
    {
        // The string is rebuilt from scratch. Each SaveItemList index whose name matches a held
        // item is appended with a space, so with SaveItemList [Key, Book, Knife] and Key and Knife
        // held, the result is "0 2 ".
        PlayerPrefs.SetString("SavedItems", "");
        for (int i = 0; i < SaveItemList.Count; i++)
        {
            for (int j = 0; j < Items.Count; j++)
            {
                
                if (SaveItemList[i].name == Items[j].name)
                {
                    
                    PlayerPrefs.SetString("SavedItems", PlayerPrefs.GetString("SavedItems") + i + " ");
                }
            }
        }
    }

    public void addSavedItems()
    {
        
        if (PlayerPrefs.GetString("SavedItems") != "")
        {
            string[] items = PlayerPrefs.GetString("SavedItems").Split(' ');
            for (int i = 0; i < items.Length; i++)
            {
                // The trailing space leaves an empty last piece, and the loop stops there.
                if (items[i] == "")
                    break;
                // Indexes map back to prefabs, so SaveItemList must keep its order between saves
                // and loads.
                Items.Add(SaveItemList[int.Parse(items[i])]);
            }
        }
        
    }

    public void initiateItems()
    {
        for (int i = 0; i < Items.Count; i++)
        {
            drawer.AddItem(Items[i], false);
        }

        saveItems();
    }

    public void destroyItem(string itemName)
    {

        for (int i = 0; i < Items.Count; i++)
        {

            if (Items[i].name == itemName)
            {
                Items.RemoveAt(i);
            }

        }

        // The first drawer object tagged "ITEM IN DRAWER" with that name is destroyed, and the
        // list is saved whether or not one was found.
        GameObject [] drawerItems = GameObject.FindGameObjectsWithTag("ITEM IN DRAWER");

        for (int i = 0; i < drawerItems.Length; i++)
        {
            if (itemName == drawerItems[i].name)
            {
                Destroy(drawerItems[i]);
                saveItems();
                return;
            }
        }
        saveItems();
        Debug.Log("ITEM NOT FOUND");

    }
}
