/*
 * Shows a custom cursor texture with the given hot spot while the pointer is over this object,
 * unless inactive, and restores the system cursor on exit.
 */
using UnityEngine;

public class MouseHoverPointer : MonoBehaviour
{
    public bool active = true;
    public Texture2D cursorTexture;
    public Vector2 hotSpot = Vector2.zero;
    public CursorMode cursorMode = CursorMode.Auto;

    public void OnMouseEnter()
    {
        if(!active)
        {
            return;
        }

        Cursor.SetCursor(cursorTexture, hotSpot, cursorMode);
    }

    public void OnMouseExit()
    {
        Cursor.SetCursor(null, Vector2.zero, cursorMode);
    }
}
