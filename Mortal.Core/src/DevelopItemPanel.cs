/*
 * Fills one row of the develop list for a candidate. Setup puts its next item's icon on every
 * image and writes its localized name. It shows the unlocked or the locked object depending on
 * CheckConditions, and also sets the already-developed marker and the required-level text. Turning
 * the row's toggle on raises the event with this row's candidate, and turning it off raises null.
 */
using UnityEngine;
using UnityEngine.UI;

using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
public class DevelopItemPanel : MonoBehaviour
{
    [SerializeField]
    private UpgradeDevelopItemEvent _toggleEvent;
    [SerializeField]
    private Image[] _iconImage;
    [SerializeField]
    private Text _nameText;
    [SerializeField]
    private GameObject _publicObj;
    [SerializeField]
    private GameObject _alreadyDev;
    [SerializeField]
    private GameObject _lockObj;
    [SerializeField]
    private Text _levelText;
    private UpgradeDevelopItem _item;
    //==================================================================
    public void OnToggleDevelopItem(bool toggle)
    {
        if(toggle){
            _toggleEvent.Raise(_item);
        }else{
            _toggleEvent.Raise(null);
        }
    }
    //==================================================================
    public void Setup(UpgradeDevelopItem item)
    {
        LocalizationManager l = LocalizationManager.Instance;
        // Kept so OnToggleDevelopItem can raise this candidate later; Setup must run before the
        // toggle is used.
        _item = item;
        foreach(var icon in _iconImage){
            icon.sprite = item.NextItem.Icon;
        }
        _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(item.NextItem.GetNameKey());
        bool check = item.CheckConditions();
        _publicObj.SetActive(check);
        _lockObj.SetActive(!check);
        _alreadyDev.SetActive(item.NextItem.AlreadyDevelop);
        // 需求等級
        {
            string locale = l.LocaleResolver.GetString("Develop/RequireLevel");
            int value = item.RequiredLevel;
            // Example: a "Develop/RequireLevel" text containing {0} with RequiredLevel 5 shows 5
            // in that slot.
            string text = string.Format(locale, value.ToString());
            _levelText.text = text;
        }
    }
}

}
