/*
 * Destroys this pickup at start if the inventory already holds its assigned item, so a collected
 * item doesn't reappear.
 */
using UnityEngine;
using UnityEngine.UI;

public class LighterFluid : MonoBehaviour
{
    public GameObject item;
    private void Start()
    {
        // The inventory is looked up again on every pass and items are compared by object
        // reference; a match destroys this object, but the loop still finishes its pass.
        for (int i = 0; i < FindObjectOfType<Inventory>().Items.Count; i++)
        {
            if (FindObjectOfType<Inventory>().Items[i] == item)
                Destroy(this.gameObject);
        }
    }
}
