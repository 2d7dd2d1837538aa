/*
 * Keeps a fill image in step with the health percentage of the CharacterHealth found on this
 * object or a parent. It subscribes in Awake and unsubscribes on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class HealthBar : MonoBehaviour
    {

        [SerializeField] Image _foregroundImage;

        private CharacterHealth _characterHealth;

        private void Awake()
        {
            // A CharacterHealth must exist on this object or above it; otherwise the subscription
            // throws.
            _characterHealth = GetComponentInParent<CharacterHealth>();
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
