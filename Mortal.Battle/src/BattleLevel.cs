/*
 * Holds one battle level's settings as an editor asset: music, win conditions, scene and
 * background, timed events, per-side NPC configs with head counts, and projectile spawners.
 * Callers read the serialized values through read-only properties. SetupData prepares every NPC
 * config on all three sides. The two head-count methods choose between a custom count, a flag's
 * runtime state, or the summed team sizes. ExecuteEvent is called with a time value and starts the
 * action of each event whose trigger passes as a coroutine on the given manager; ResetEvents
 * clears those triggers again.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle {
    //這不是ICollectionData
    [CreateAssetMenu(menuName = "Mortal/Battle/Level", fileName = "BattleLevel")]
    //戰場設定
    public class BattleLevel : ScriptableObject {
        //基本設定
        [SerializeField, Label("對象名稱KEY")] 
        private string _nameKey = null;
        /// <summary>
        /// Exposes the serialized flag only; nothing in this class reads it.
        /// </summary>
        public bool DisablePause => _disablePause;
        [SerializeField, Label("關閉暫停")] 
        private bool _disablePause = false;
        public string NameKey => _nameKey;
        [SerializeField, Label("音樂")] 
        private Core.MusicData _musicData = null;
        public Core.MusicData MusicData => _musicData;
        [SerializeField, Label("開始後切換音樂")] 
        private bool _changeMusic = false;
        public bool ChangeMusic => _changeMusic;
        /// <summary>
        /// ShowIf hides this delay and the second track in the inspector unless the music-change
        /// toggle is on; the stored values stay either way.
        /// </summary>
        [SerializeField, Label("延遲撥放"), ShowIf(nameof(_changeMusic))] 
        private float _delayPlayMusic = 0;
        public float DelayPlayMusic => _delayPlayMusic;
        [SerializeField, Label("音樂2"), ShowIf(nameof(_changeMusic))]
        private Core.MusicData _musicData2 = null;
        public Core.MusicData MusicData2 => _musicData2;
        [Header("勝利條件")]
        [SerializeField, Label("時間到")] 
        private bool _victoryTimeout = false;
        public bool VictoryTimeout => _victoryTimeout;
        /// <summary>
        /// Edited only when the timeout win condition is on; the inspector keeps it between 1 and
        /// 200.
        /// </summary>
        [SerializeField, Label("關卡時間"), EnableIf(nameof(_victoryTimeout)), MinValue(1), MaxValue(200)]
        private int _time = 0;
        public int Time => _time;
        [SerializeField, Label("其中一方全滅")]
        private bool _victoryDefeat = false;
        public bool VitoryDefeat => _victoryDefeat;
        [Header("資料設定")]
        [SerializeField, Label("場景物件")]
        private GameObject _scenePrefab = null;
        public GameObject ScenePrfab => _scenePrefab;
        [SerializeField, Label("背景"), ShowAssetPreview(64, 64)]
        private Sprite _background = null;
        public Sprite Background => _background;
        [SerializeField, Label("事件")] 
        private BattleEventData[] _events = null;
        [Header("我方 NPC 設定")]
        [SerializeField, Label("設定")] 
        private BattleNpcConfigData[] _friendConfig = null;
        [SerializeField, Label("使用自訂人數"), Tooltip("關閉則使用目前門派人數")] 
        private bool _friendUsePeople = false;
        public bool FriendUsePeople => _friendUsePeople;
        /// <summary>
        /// MinValue keeps the fixed count at zero or more, and EnableIf lets it be edited only
        /// while the custom-count toggle is on.
        /// </summary>
        [SerializeField, Label("自訂人數"), MinValue(0), EnableIf(nameof(_friendUsePeople))] 
        private int _friendPeople = 0;
        /// <summary>
        /// Read only when the custom-count toggle is on, and only its State above zero counts;
        /// otherwise the fixed count is used.
        /// </summary>
        [SerializeField, Label("自訂人數變數")]
        private Core.FlagData _friendPeopleFlag = null;
        [SerializeField, Label("使用自訂暗器開發等級"), Tooltip("關閉則使用暗器鍛造開發")] 
        private bool _friendUseWeapon = false;
        public bool FriendUseWeapon => _friendUseWeapon;
        [SerializeField, Label("自訂暗器等級"), MinValue(0), EnableIf(nameof(_friendUseWeapon))] 
        private int _friendWeaponLevel = 0;
        public int FriendPeople => _friendPeople;
        public int FriendWeaponLevel => _friendWeaponLevel;
        [SerializeField, Label("產生器 Prefab")] 
        private GameObject _friendSpawnerPrefab = null;
        public GameObject FriendSpawnerPrefab => _friendSpawnerPrefab;
        [SerializeField, Label("陣型位置 Prefab")] 
        private GameObject _friendSpawnPointsPrefab = null;
        public GameObject FriendSpawnPointsPrefab => _friendSpawnPointsPrefab;
        [Header("敵方 NPC 設定")]
        [SerializeField, Label("設定")] 
        private BattleNpcConfigData[] _enemyConfig = null;
        [SerializeField, Label("備註")] 
        private string _enemyNote = null;
        [SerializeField, Label("使用自訂人數"), Tooltip("關閉則使用設定的門派資料")] 
        private bool _enemyUsePeople = false;
        public bool EnemyUsePeople => _enemyUsePeople;
        /// <summary>
        /// Same rules as the friendly fixed count: zero or more, editable only with the toggle on.
        /// </summary>
        [SerializeField, Label("自訂人數"), MinValue(0), EnableIf(nameof(_enemyUsePeople))] 
        private int _enemyPeople = 0;
        [SerializeField, Label("自訂人數變數")] 
        private Core.FlagData _enemyPeopleFlag = null;
        [SerializeField, Label("產生器 Prefab")] 
        private GameObject _enemySpawnerPrefab = null;
        public GameObject EnemySpawnerPrefab => _enemySpawnerPrefab;
        [SerializeField, Label("陣型位置 Prefab")] 
        private GameObject _enemySpawnPointsPrefab = null;
        public GameObject EnemySpawnPointsPrefab => _enemySpawnPointsPrefab;
        [Header("中立 NPC 設定")]
        [SerializeField, Label("設定")] 
        private BattleNpcConfigData[] _neutralConfig = null;
        [SerializeField, Label("備註")] 
        private string _neutralNote = null;
        [SerializeField, Label("使用自訂人數"), Tooltip("關閉則使用設定的門派資料")] 
        private bool _neutralUsePeople = false;
        /// <summary>
        /// The neutral side has no flag and no count method; callers read NeutralPeople directly.
        /// </summary>
        public bool NeutralUsePeople => _neutralUsePeople;
        [SerializeField, Label("自訂人數"), MinValue(0), EnableIf(nameof(_neutralUsePeople))] 
        private int _neutralPeople = 0;
        public int NeutralPeople => _neutralPeople;
        [SerializeField, Label("產生器 Prefab")] 
        private GameObject _neutralSpawnerPrefab = null;
        public GameObject NeutralSpawnerPrefab => _neutralSpawnerPrefab;
        [SerializeField, Label("陣型位置 Prefab")] 
        private GameObject _neutralSpawnPointsPrefab = null;
        public GameObject NeutralSpawnPointsPrefab => _neutralSpawnPointsPrefab;
        [Header("拋射物產生物件")]
        [SerializeField, Label("延遲產生時間")] 
        private float _delaySpawnWeapon = 0;
        public float DelaySpawnWeapon => _delaySpawnWeapon;
        [SerializeField, Label("拋射物產生器 Prefab")] 
        private GameObject[] _weaponSpawnerPrefab = null;
        /// <summary>
        /// Returns the serialized array itself, so a change to its elements by a caller changes the
        /// asset's data.
        /// </summary>
        public GameObject[] WeaponSpawnerPrefab => _weaponSpawnerPrefab;

        //設定資料
        public void SetupData () { //設定 NPC 數值資料來源狀態，避免直接使用 ScriptableObject 屬造成資料變更
            // The three config arrays are walked with no null check, so each must be assigned
            // before this is called; friendly configs are set up first, then enemy, then neutral.
            foreach(var npc in _friendConfig) npc.Setup();
            foreach(var npc in _enemyConfig) npc.Setup();
            foreach(var npc in _neutralConfig) npc.Setup();
        }
        //取得友方人數
        public int GetFriendPeople () {
            // With a custom count, a flag state above zero wins. A null flag, or a state of zero
            // or less, falls back to the fixed count.
            if(_friendUsePeople) {
                if(_friendPeopleFlag == null) return _friendPeople;
                
                if(_friendPeopleFlag.State > 0) return _friendPeopleFlag.State;
                return _friendPeople;
            }

            // Without a custom count, sums each config's team size. Example: teams of 3 and 5 give
            // 8.
            var people = 0;
            // Reached only when the custom-count toggle is off; an empty config array gives 0.
            foreach(var data in _friendConfig) {
                var npcPeople = data.TeamStat.GetPeopleByTeam();
                people += npcPeople; //使用實際人數
            }

            return people;
        }
        //取得敵方人數
        public int GetEnemyPeople () {
            // Same choice as the friendly count. Example: with the toggle on and a fixed count of
            // 4, a flag state of 0 returns 4 and a state of 6 returns 6.
            if(_enemyUsePeople) { 
                if(_enemyPeopleFlag == null) return _enemyPeople;
                
                if(_enemyPeopleFlag.State > 0) return _enemyPeopleFlag.State;
                return _enemyPeople;
            }

            // Without a custom count, adds up each enemy config's team size. An empty array gives
            // 0.
            var people = 0;
            foreach(var data in _enemyConfig) {
                var npcPeople = data.TeamStat.GetPeopleByTeam();
                people += npcPeople; //使用實際人數
            }

            return people;

        }

        //執行事件
        public void ExecuteEvent(int time, GameLevelManager manager) {
            // A level with no events array does nothing here.
            if(_events == null) return;

            // Every event whose trigger check passes fires, so several can fire in one call.
            foreach(var e in _events) {
                // The action runs as a coroutine started on the manager, so it can span frames and
                // this loop does not wait for it to finish.
                if(e.CheckTrigger(time)) manager.StartCoroutine(e.ExecuteAction());
            }
        }

        //重新挑戰時清除事件的觸發紀錄
        public void ResetEvents() {
            if(_events == null) return;
            // Calls ResetTrigger on each event; as in ExecuteEvent, a null events array makes this
            // a no-op.
            foreach(var e in _events) e.ResetTrigger();
        }
        
        //取得Namekey
        public string GetNameKey () {
            // Prefixes the key, so an empty key still yields "EnemyTeam/".
            return "EnemyTeam/" + _nameKey;
        }
    }
}
