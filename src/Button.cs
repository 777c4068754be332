using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A touch area: on touch down, drag and up it sends its target the messages set on it, the drag
/// with the Button itself. Touches are ignored while it is disabled or while SWMain.locked is set.
/// </summary>
public class Button : MonoBehaviour
{
    static readonly List<Button> buttons = new List<Button>();
    public bool buttonEnabled = true;
    public GameObject target;
    public string pressMessage, slideMessage, releaseMessage;
    /// <summary>The finger's movement since the last drag event.</summary>
    public Vector3 slideOffset;
    Vector3 lastPosition;

    void Awake() => buttons.Add(this);

    public static Button Find(string name)
    {
        buttons.RemoveAll(b => !b);
        return buttons.Find(b => b.name == name);
    }

    void OnMouseDown()
    {
        lastPosition = Input.mousePosition;
        Send(pressMessage);
    }

    void OnMouseDrag()
    {
        slideOffset = Input.mousePosition - lastPosition;
        lastPosition = Input.mousePosition;
        Send(slideMessage, this);
    }

    void OnMouseUp() => Send(releaseMessage);

    void Send(string message, object value = null)
    {
        if (buttonEnabled && !SWMain.locked && !string.IsNullOrEmpty(message))
            target.SendMessage(message, value);
    }
}
