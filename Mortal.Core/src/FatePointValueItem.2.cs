/*
 * Shows exactly one of two objects: the normal one when Setup gets true, the disabled one
 * otherwise.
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
