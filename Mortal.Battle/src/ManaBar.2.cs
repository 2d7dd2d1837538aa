/*
 * Mirrors the parent character's mana on a fill image, setting its fill amount from each mana
 * percentage event; the handler is added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class ManaBar : MonoBehaviour
    {
        [SerializeField]private Image _barImage;
        private CharacterMana _characterMana;

        private void Awake()
        {
            _characterMana = GetComponentInParent<CharacterMana>();
            _characterMana.OnManaPctChanged += HandleManaChanged;
        }
        
        private void OnDestroy()
        {
            _characterMana.OnManaPctChanged -= HandleManaChanged;
        }
        
        private void HandleManaChanged(float pct)
        {
            _barImage.fillAmount = pct;
        }
    }
}
