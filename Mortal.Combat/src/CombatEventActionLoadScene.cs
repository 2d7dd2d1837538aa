/*
 * Asks the CombatManager to load either the next scene or a named scene, waits for that load
 * coroutine, then yields one more frame.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/讀取場景", fileName = "LoadScene")]
    public class CombatEventActionLoadScene : CombatEventAction
    {
        [SerializeField, Label("類型")] private CombatLoadSecneType _type = CombatLoadSecneType.下一個場景;

        /// <summary>
        /// ShowIf finds UseLoadScene by its name string, so renaming that property stops this field
        /// from appearing in the inspector.
        /// </summary>
        [SerializeField, Label("場景名稱"), Scene, ShowIf("UseLoadScene")] private string _sceneName = "";

        private bool UseLoadScene => _type == CombatLoadSecneType.指定場景;

        public override IEnumerator Action(CombatManager combatManager)
        {
            // A type value that matches neither case loads nothing and only yields the final
            // frame.
            switch (_type)
            {
                case CombatLoadSecneType.下一個場景:
                    yield return combatManager.LoadNextScene();
                    break;
                case CombatLoadSecneType.指定場景:
                    yield return combatManager.LoadNewScene(_sceneName);
                    break;
            }
            yield return null;
        }

        private enum CombatLoadSecneType
        {
            下一個場景 = 1,
            指定場景 = 2,
        }
    }
}
