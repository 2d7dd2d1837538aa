/*
 * Holds one free-mode location's settings as an asset: whether it is enabled, flag actions to run
 * on a visit, the script to run and the dialog to show. The location's controller queries it
 * through these methods. Dialog choice takes the first conditional entry whose condition passes
 * and otherwise falls back to the default.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Free
{
    [CreateAssetMenu(menuName = "Mortal/養成/場所資料")]
    public class FreePositionData : ScriptableObject
    {
        [SerializeField, LabelAttribute("不啟用的條件")]
        ConditionResultData _disableCondition;

        [SerializeField, LabelAttribute("旗標條件")]
        PositionConditionFlagItem[] _conditionFlags;

        [SerializeField, LabelAttribute("預設腳本")]
        string _defaultScript = "";

        [SerializeField, LabelAttribute("預設對話")]
        PositionDialogItem _defaultDialog;

        [SerializeField, LabelAttribute("條件對話")]
        ConditionPositionDialogItem[] _conditionDialog;

        public bool GetActiveConditionResult()
        {
            // The location counts as enabled only when the disable condition evaluates false.
            return !_disableCondition.Execute();
        }

        public void SetConditionFlag()
        {
            // Every flag item runs in array order, whatever script follows.
            foreach(PositionConditionFlagItem item in _conditionFlags)
            {
                item.Execute();
            }
        }

        public string GetExecuteScript(float randomValue)
        {
            return _defaultScript;
        }

        public PositionDialogItem GetDialog()
        {
            // A null conditional array goes straight to the default dialog.
            if (_conditionDialog != null)
            {
                // First match in array order wins, so earlier entries take priority.
                foreach (ConditionPositionDialogItem item in _conditionDialog)
                {
                    if (item.Condition.Execute())
                    {
                        return item.DialogItem;
                    }
                }
            }

            return _defaultDialog;
        }
    }
}
