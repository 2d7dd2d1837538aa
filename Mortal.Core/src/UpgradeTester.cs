/*
 * Test harness that opens the upgrade panel when the scene starts.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Core 
{
    public class UpgradeTester : MonoBehaviour 
    {
        [SerializeField] private GameStat _data;
        [SerializeField] private UpgradePanel _panel;
        /// <summary>
        /// Start runs as a coroutine and finishes only after the panel is closed.
        /// </summary>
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
