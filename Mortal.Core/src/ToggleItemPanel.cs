/*
 * Switches between a normal and a disabled look, keeping exactly one of the two objects active,
 * and records the state in CurrentStatus.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class ToggleItemPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _normal;
        [SerializeField] private GameObject _disable;

        public bool CurrentStatus { get; private set; }

        private void Awake()
        {
            // Every panel starts in the off state until Toggle(true) is called.
            Toggle(false);
        }

        public void Toggle(bool status)
        {
            CurrentStatus = status;
            _normal.SetActive(status);
            _disable.SetActive(!status);
        }

    }

}
