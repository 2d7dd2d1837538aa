/*
 * Event action that loads a scene: either the manager's next scene or a scene picked by name in
 * the inspector, with the name field shown only when the named-scene type is selected.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/讀取場景", fileName = "LoadScene")]
    public class CombatEventActionLoadScene : CombatEventAction
    {
        private enum CombatLoadSecneType
        {
            下一個場景 = 1,
            指定場景 = 2,
        }

        [SerializeField, Label("類型")]
        private CombatLoadSecneType _type = CombatLoadSecneType.下一個場景;

        [SerializeField, Label("場景名稱"), Scene, ShowIf("UseLoadScene")]
        private string _sceneName = "";
        /// <summary>
        /// ShowIf finds this property by its name string, so renaming it breaks the inspector's
        /// show rule for _sceneName.
        /// </summary>
        private bool UseLoadScene => _type == CombatLoadSecneType.指定場景;

        public override IEnumerator Action(CombatManager combatManager)
        {
            switch (_type)
            {
                case CombatLoadSecneType.下一個場景:
                    yield return combatManager.LoadNextScene();
                    break;
                case CombatLoadSecneType.指定場景:
                    yield return combatManager.LoadNewScene(_sceneName);
                    break;
                // Any other enum value loads nothing and just yields one frame.
                default:
                    break;
            }
            yield return null;
        }
    }

}
