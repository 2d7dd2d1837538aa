using LegendOfMortalAccessibilityMod;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// Pops up one stat change. Two-sided stats (陰陽, 善惡) use the needle form, the rest the plain
    /// bar; each pop-up removes itself when done.
    /// </summary>
    public class StatModifyMessagePanel : MonoBehaviour
    {
        [SerializeField] private GameObject _normalPrefab;
        [SerializeField] private GameObject _twoFormsPrefab;
        [SerializeField] private Transform _container;

        public void DisplayStatModification(GameStat stat, int value)
        {
            AccessibilityRuntime.NotifyStatModification(stat, value);
            bool twoForms = stat.PropertyType == GameStatPropertyType.陰陽 || stat.PropertyType == GameStatPropertyType.善惡;
            var obj = Instantiate(twoForms ? _twoFormsPrefab : _normalPrefab, _container);
            obj.GetComponent<IStatModification>().Setup(stat, value);
        }
    }
}
