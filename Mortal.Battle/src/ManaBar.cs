/*
 * Mirrors the mana percentage reported by a CharacterMana on this object or a parent into a fill
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class ManaBar : MonoBehaviour
    {
         [SerializeField] private Image _barImage;

        private CharacterMana _characterMana;

        private void Awake()
        {
            // A CharacterMana must exist on this object or above it for the subscription to
            // succeed.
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
