/*
 * Logs "Click" for each pointer click the EventSystem delivers to this object, then a second line
 * naming the button. The three checks are separate ifs, but each click carries one button, so only
 * one of them matches.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickHandlerTest : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Click");
        // Left Click = 0
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            Debug.Log("Left click");
        }
        // Middle Click = 2
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            Debug.Log("Middle click");
        }
        // Right Click = 1
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("Right click");
        }
    }
}
