/*
 * Gamepad controls popup whose Close simply deactivates its object.
 */
using CytaVan.Common.UI;

public class PopupGamepadControls : PopupView
{
    public override void Close()
    {
        gameObject.SetActive(false);
    }
}
