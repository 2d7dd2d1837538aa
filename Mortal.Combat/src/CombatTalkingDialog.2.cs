/*
 * Asset that holds the combat lines as string arrays, one pool per situation, and offers an
 * inspector button that sorts every pool.
 */
using NaughtyAttributes;
using UnityEngine;
using System.Linq;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Talking Dialogs")]
    public class CombatTalkingDialog : ScriptableObject
    {
        /// <summary>
        /// An inspector-only note; nothing in this class reads it.
        /// </summary>
        [SerializeField, TextArea()] string _desc;

        [Label("普通台詞")] public string[] NormalTalk;
        [Label("善良台詞")] public string[] GoodTalk;
        [Label("邪惡台詞")] public string[] BadTalk;
        [Label("無法動作台詞")] public string[] StopAction;
        [Label("嘴功被中斷")] public string[] StopTalk;
        [Label("被嘴攻之後")] public string[] TalkAttacked;
        [Label("自動攻擊")] public string[] AutoAttack;
        [Label("休息")] public string[] NoAction;

        [Button("重新排序")]
        private void Resort()
        {
            // Each sorted result is written back to its own field, since ResortArray returns a new
            // array and leaves the old one untouched.
            NormalTalk = ResortArray(NormalTalk);
            GoodTalk = ResortArray(GoodTalk);
            BadTalk = ResortArray(BadTalk);
            StopAction = ResortArray(StopAction);
            StopTalk = ResortArray(StopTalk);
            TalkAttacked = ResortArray(TalkAttacked);
            AutoAttack = ResortArray(AutoAttack);
            NoAction = ResortArray(NoAction);
        }

        /// <summary>
        /// Uses LINQ ordering with the default string comparison, which depends on culture, and
        /// returns a new array.
        /// </summary>
        private string[] ResortArray(string[] array)
        {
            return (from x in array
                    orderby x
                    select x)
                        .ToArray();
        }
    }
}
