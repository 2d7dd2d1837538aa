/*
 * Stores the authored setup of one combat level as an asset: background, description, music, the
 * enemy's stats, both sides' dialogue, a talking event, win and lose flag sets and the event data
 * to run. All fields except Events are read back through read-only properties.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 戰鬥關卡數值資料 </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/Level")]
    public class CombatLevel : ScriptableObject
    {
        [SerializeField] [Label("背景")] [ShowAssetPreview] private Sprite _backImage;

        [SerializeField] [Label("關卡描述")] [TextArea]
        private string _desc = string.Empty;

        [SerializeField] [Label("死亡結局")] private bool _deadEnd;

        /// <summary>
        /// ShowIf only hides this field in the inspector while _deadEnd is off; DeadLibrary still
        /// returns any value that was set earlier.
        /// </summary>
        [SerializeField] [Label("死亡結局標題")] [ShowIf("_deadEnd")]
        private LibraryItemData _deadLibrary;

        [SerializeField] [Label("音樂")] private MusicData _musicData;
        [SerializeField] [Label("敵人數值")] private CombatStat _enemyStat;
        [SerializeField] [Label("敵人台詞")] private CombatTalkingDialog _enemyTalking;

        [SerializeField] [Label("玩家台詞")] private CombatTalkingDialog _playerTalking;
        [SerializeField] [Label("特殊對話事件")] private CombatTalkingEventData _talkingEvent;

        [SerializeField] [Label("勝利結果旗標設定")] [ReorderableList]
        private CombatResultFlag[] _winResult;

        [SerializeField] [Label("失敗結果旗標設定")] [ReorderableList]
        private CombatResultFlag[] _loseResult;

        /// <summary>
        /// Events is a public field, so code holding this asset can change the list, and every user
        /// of the same asset sees the change.
        /// </summary>
        [Label("事件設定")] [ReorderableList] public System.Collections.Generic.List<CombatEventData> Events = new System.Collections.Generic.List<CombatEventData>();

        public string Desc => _desc;
        public Sprite BackImage => _backImage;
        public MusicData MusicData => _musicData;
        public CombatStat EnemyStat => _enemyStat;
        public CombatTalkingDialog EnemyTalking => _enemyTalking;
        public CombatTalkingDialog PlayerTalking => _playerTalking;
        /// <summary>
        /// The arrays are handed out as they are, so writing to an element writes to the asset.
        /// </summary>
        public CombatResultFlag[] WinResult => _winResult;
        public CombatResultFlag[] LoseResult => _loseResult;
        public CombatTalkingEventData TalkingEvent => _talkingEvent;
        public bool DeadEnd => _deadEnd;
        public LibraryItemData DeadLibrary => _deadLibrary;
    }
}
