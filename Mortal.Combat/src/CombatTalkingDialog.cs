/*
 * Holds the pools of lines a combatant can say in each situation, one string array per situation,
 * and offers an inspector button that sorts every pool.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Talking Dialogs")]
    public class CombatTalkingDialog : ScriptableObject
    {
        [SerializeField, TextArea] private string _desc;
        
        [Label("普通台詞")]
        public string[] NormalTalk;

        [Label("善良台詞")]
        public string[] GoodTalk;

        [Label("邪惡台詞")]
        public string[] BadTalk;
        
        [Label("無法動作台詞")]
        public string[] StopAction;

        [Label("嘴功被中斷")]
        public string[] StopTalk;

        [Label("被嘴攻之後")]
        public string[] TalkAttacked;

        [Label("膽怯台詞")]
        public string[] Coward;

        [Label("自動攻擊")]
        public string[] AutoAttack;

        [Label("休息")]
        public string[] NoAction;

        /// <summary>
        /// NaughtyAttributes shows this method as an inspector button; each array is replaced by a
        /// new sorted copy.
        /// </summary>
        [Button("重新排序")]
        private void Resort()
        {
            NormalTalk = ResortArray(NormalTalk);
            GoodTalk = ResortArray(GoodTalk);
            BadTalk = ResortArray(BadTalk);
            
            StopAction = ResortArray(StopAction);
            StopTalk = ResortArray(StopTalk);
            TalkAttacked = ResortArray(TalkAttacked);
            Coward = ResortArray(Coward);
            AutoAttack = ResortArray(AutoAttack);
            NoAction = ResortArray(NoAction);
        }

        private string[] ResortArray(string[] array)
        {
            // OrderBy sorts with the default string comparer and is stable, so identical lines
            // keep their relative order.
            return array.OrderBy(x => x).ToArray();
        }
    }
}
