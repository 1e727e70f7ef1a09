/*
 * Lets a note be dragged at a camera depth of 10 while keeping the grab offset, then lets
 * GridPuzzle choose where it lands, given its kind.
 */
using UnityEngine;

public class PostItNote : MonoBehaviour
{
    public string kind;
    float offsetX;
    float offsetY;

    private void OnMouseDown(){
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 10f;
        // The offset stops the note from jumping so its centre sits under the cursor.
        offsetX = transform.position.x - Camera.main.ScreenToWorldPoint(mousePosition).x;
        offsetY = transform.position.y - Camera.main.ScreenToWorldPoint(mousePosition).y;
    }
    void OnMouseDrag(){
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 10f;
        transform.position = new Vector3(Camera.main.ScreenToWorldPoint(mousePosition).x + offsetX,
                    Camera.main.ScreenToWorldPoint(mousePosition).y + offsetY, transform.position.z);
    }
    private void OnMouseUp(){
        //snap to the grid square it was dropped on, if any
        transform.position = FindObjectOfType<GridPuzzle>().checkClosest(transform.position, kind);
    }
}
