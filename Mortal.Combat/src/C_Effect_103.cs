/*
 * Gives the source a talk provider that returns one localized line per call, walking the
 * configured key list in order with its position held in a flag; removing the effect clears the
 * provider.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// 嘴攻台詞
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/嘴攻/依序嘴攻台詞", fileName = "C_Effect_103")]
    public class C_Effect_103 : CombatStateEffectUnitScriptable
    {
        [Header("依序台詞"), SerializeField, Label("依序台詞Key")] private string[] _talkKeys;
        [SerializeField, Label("紀錄旗標")] private FlagData _flag;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;

            // The lambda captures the manager, so later calls to the provider can localize lines
            // without taking a parameter.
            param.Source.Stat.SequentialTalkProvider = () => GetNextTalk(combatManager);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.SequentialTalkProvider = null;

            yield return null;
        }

        /// <summary>取得下一句台詞並推進進度</summary>
        private string GetNextTalk(CombatManager combatManager)
        {
            int state = _flag.State;

            // Example: with two keys and State 0, the call returns key 0's line and sets State to
            // 1; at State 2 it returns null and the flag is left unchanged.
            if (_talkKeys == null || state < 0 || state >= _talkKeys.Length)
            {
                return null;
            }

            string dialog = combatManager.GetLocalizeString("CombatTalking/" + _talkKeys[state]);

            _flag.State = state + 1;

            return dialog;
        }

    }
}
