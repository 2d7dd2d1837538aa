/*
 * Serializable snapshot of a whole play session: version, tick stamp, demo and new-game-plus
 * flags, current scripts and scene, calendar position, random state, stats, upgrades,
 * relationships, missions, event flags, inventories, enemy teams, talents, battle skills, shop,
 * story and time records. The constructor creates every list plus MainMission and Shop, while the
 * strings, FreeRandomState and scalar fields keep their default values. Consumables is marked
 * OptionalField so serialized data lacking it can still be read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class GameSave
    {
        public string Version;
        public long TimeTick;
        public bool IsDemo;
        public bool NewGamePlus;
        public string CurrentStoryScript;
        public string StartStoryScript;
        public string CurrentScene;
        public string CurrentSceneKey;
        public string CurrentNextScene;
        public string CurrentTravelScript;
        public string TempScript1;
        public string TempScript2;
        public string TempScript3;
        public UnityRandomState FreeRandomState;
        /// <summary>
        /// Calendar position is stored as separate year, month and stage fields, plus the day
        /// environment, rather than as a GameTime object.
        /// </summary>
        public int CurrentYear;
        public int CurrentMonth;
        public MonthStageType CurrentStage;
        public DayEnvironmentType CurrentDayEnvironment;
        /// <summary>
        /// Stats are stored as key/value StatSave entries, not as fixed fields like PlayerSave.
        /// </summary>
        public List<StatSave> Stats;
        /// <summary>
        /// Upgrade selections are fixed named string slots, two for poison and five for weapons,
        /// kept apart from the upgrade item lists below.
        /// </summary>
        public string CurrentUpgradePoison1;
        public string CurrentUpgradePoison2;
        public string CurrentUpgradeWeapon1;
        public string CurrentUpgradeWeapon2;
        public string CurrentUpgradeWeapon3;
        public string CurrentUpgradeWeapon4;
        public string CurrentUpgradeWeapon5;
        /// <summary>
        /// Four battle skill slots held as strings, separate from the BattleSkills list of full
        /// records.
        /// </summary>
        public string BattleSkill_1;
        public string BattleSkill_2;
        public string BattleSkill_3;
        public string BattleSkill_4;
        public List<UpgradeItemSave> PoisonUpgradeItem;
        public List<UpgradeItemSave> WeaponUpgradeItem;
        public List<UpgradeItemSave> UpgradeItemBackups;
        public List<RelationshipSave> Relationships;
        public bool IsTriggerSubMission;
        public string TriggerSubMissionKey;
        /// <summary>
        /// A single record, created empty by the constructor, whereas sub missions form a list.
        /// </summary>
        public MissionSave MainMission;
        public List<MissionSave> SubMissions;
        public List<EventFlagSave> EventFlags;
        public List<BookSave> Books;
        public List<MiscSave> Miscs;
        public List<SpecialItemSave> SpecialItems;
        /// <summary>
        /// Held consumables. Saves written before this field existed load it as null.
        /// </summary>
        [OptionalField]
        public List<MiscSave> Consumables;
        public string CurrentEnemyTeamId;
        public List<EnemyTeamSave> EnemyTeams;
        public List<TalentSave> Talents;
        public List<BattleSkillSave> BattleSkills;
        public ShopSave Shop;
        public List<StorySave> StorySave;
        public List<TimeSave> TimeSave;
        public string RestoreData;

        /// <summary>
        /// Creates every collection and the MainMission and Shop objects, so code can add entries
        /// to a newly constructed save right away; fields not listed here start as null or zero.
        /// </summary>
        public GameSave()
        {
            Stats = new List<StatSave>();

            PoisonUpgradeItem = new List<UpgradeItemSave>();
            WeaponUpgradeItem = new List<UpgradeItemSave>();
            UpgradeItemBackups = new List<UpgradeItemSave>();

            Relationships = new List<RelationshipSave>();

            MainMission = new MissionSave();
            SubMissions = new List<MissionSave>();

            EventFlags = new List<EventFlagSave>();
            Books = new List<BookSave>();
            Miscs = new List<MiscSave>();
            SpecialItems = new List<SpecialItemSave>();
            Consumables = new List<MiscSave>();
            EnemyTeams = new List<EnemyTeamSave>();

            Shop = new ShopSave();

            Talents = new List<TalentSave>();
            BattleSkills = new List<BattleSkillSave>();

            StorySave = new List<StorySave>();
            TimeSave = new List<TimeSave>();
        }
    }
}
