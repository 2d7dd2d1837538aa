/*
 * Single tip line: ShowTip sets the text and shows the background only when the text is non-empty,
 * and Start clears it so the panel begins hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatTipPanel : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private GameObject _back;
        [SerializeField]
        private Text _text; 
        #endregion

        #region LifeCycle
        private void Start()
        {
            ShowTip("");
        } 
        #endregion

        #region Method
        public void ShowTip(string text)
        {
            _back.SetActive(!string.IsNullOrEmpty(text));
            _text.text = text;
        } 
        #endregion
    }
}
