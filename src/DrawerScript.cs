/*
 * Keeps a row of item copies inside the drawer, spaced along x from its position, and slides the
 * drawer down or back up by pullDistance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawerScript : MonoBehaviour
{
    public float firstSlotX = -6f;
    public float slotSpacing = 1.5f;
    public float pullDistance = 3f;
    public bool _IdleDown { get; private set; }
    List<GameObject> items = new List<GameObject>();

    // reposition: lay the whole row out again, closing the gaps of items taken away in play
    public void AddItem(GameObject item, bool reposition)
    {
        //An item stands in the drawer only once
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].name == item.name)
            {
                return;
            }
        }

        // Copies keep the prefab's name so later duplicates are caught, and as children move with
        // the drawer; with the drawer at x 0, slot 2 lies at x -3.
        GameObject g = Instantiate(item, slotPosition(items.Count), Quaternion.identity);
        g.name = item.name;
        g.tag = "ITEM IN DRAWER";
        g.transform.SetParent(transform);
        items.Add(g);

        if (reposition)
        {
            Reposition();
        }
    }

    public void CloseOrOpen()
    {
        // _IdleDown starts false, so the first call lowers the drawer.
        if (_IdleDown)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y + pullDistance, transform.position.z);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, transform.position.y - pullDistance, transform.position.z);
        }
        _IdleDown = !_IdleDown;
    }

    public void Reposition()
    {
        // Destroyed items compare equal to null; walking backward keeps indices valid while
        // removing them.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            if (items[i] == null)
            {
                items.RemoveAt(i);
            }
        }

        for (int i = 0; i < items.Count; i++)
        {
            items[i].transform.position = slotPosition(i);
        }
    }

    Vector3 slotPosition(int i)
    {
        return new Vector3(transform.position.x + firstSlotX + i * slotSpacing, transform.position.y, transform.position.z);
    }
}
