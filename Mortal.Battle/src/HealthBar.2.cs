/*
 * Mirrors the parent character's health on a fill image. It subscribes to the health percentage
 * event in Awake, sets the fill amount to each value received, and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class HealthBar : MonoBehaviour
    {
        [SerializeField]private Image _foregroundImage;
        private                 CharacterHealth _characterHealth;

        private void Awake()
        {
            _characterHealth =  GetComponentInParent<CharacterHealth>();
            _characterHealth.OnHealthPctChanged += HandleHealthChanged;
        }
        
        private void OnDestroy()
        {
            _characterHealth.OnHealthPctChanged -= HandleHealthChanged;
        }
        
        private void HandleHealthChanged(float pct)
        {
            _foregroundImage.fillAmount = pct;
        }
    }
}
