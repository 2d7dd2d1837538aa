/*
 * On Start, runs the upgrade panel's Open coroutine; because Start is itself a coroutine, it
 * finishes only when the panel's close button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    public class UpgradeTester : MonoBehaviour
    {
        [SerializeField]
        private GameStat _data;

        [SerializeField]
        private UpgradePanel _panel;

        private IEnumerator Start()
        {
            yield return _panel.Open();
        }

        private void OnGUI()
        {
            GUILayout.Button("重置點數");
        }
    }
}
