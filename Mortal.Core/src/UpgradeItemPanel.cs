/*
 * Resets a set of toggles and can switch the first one on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
public class UpgradeItemPanel : MonoBehaviour
{
    [SerializeField]
    private Toggle[] _buttons;

    public void DisplayFirstItem()
    {
        DisableToggleItem();
        // Needs at least one toggle; every toggle is turned off before the first is switched on.
        _buttons[0].isOn = true;
    }

    public void DisableToggleItem()
    {
        foreach(var b in _buttons){
            if(b.isOn){
                b.isOn = false;
            }
        }
    }
}
}
