/*
 * Opens the character panel through CombatManager when clicked, and shows a highlight object only
 * while the pointer is over the button; Awake hides that highlight first.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mortal.Combat
{
    public class CombatStatusButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        #region Variables
        [SerializeField]
        private GameObject _hoverObject; 
        #endregion

        #region LifeCycle
        private void Awake()
        {
            _hoverObject.SetActive(false);
        } 
        #endregion

        #region Interface
        public void OnPointerClick(PointerEventData eventData)
        {
            // Passes true to show the panel; this button never closes it.
            CombatManager.Instance.ShowCharacterPanel(true);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoverObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hoverObject.SetActive(false);
        } 
        #endregion
    }
}
