/*
 * Rewrites the round label every frame by fetching the localized "CombatInfo/round" format and
 * filling it with _roundData.Value.
 */
using Mortal.Core;
using TMPro;
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatRoundUI : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private TextMeshProUGUI _valueText;
        [SerializeField]
        private CombatRound _roundData; 
        #endregion

        #region Method
        void Update()
        {
            string round = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/round");
            _valueText.text = string.Format(round, _roundData.Value);
        } 
        #endregion
    }
}
