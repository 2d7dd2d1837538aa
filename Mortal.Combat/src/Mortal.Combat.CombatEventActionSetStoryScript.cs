/*
 * When the event fires, passes _name to PlayerStatManagerData.SetStoryScript as the current story
 * script, then yields once.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，修改當前故事腳本
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/事件/動作/修改故事腳本", fileName = "StoryScript")]
    public class CombatEventActionSetStoryScript : CombatEventAction
    {
        [SerializeField, Label("腳本名稱")] private string _name = "";

        public override IEnumerator Action(CombatManager combatManager)
        {
            PlayerStatManagerData.Instance.SetStoryScript(_name);
            yield return null;
        }
    }
}
