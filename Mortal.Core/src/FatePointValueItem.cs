/*
 * Switches between two visuals. Setup(true) shows _normal and hides _disable, and Setup(false)
 * does the reverse.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class FatePointValueItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _normal;
        [SerializeField]
        private GameObject _disable;

        public void Setup(bool normal)
        {
            _normal.SetActive(normal);
            _disable.SetActive(!normal);
        }
    }
}
