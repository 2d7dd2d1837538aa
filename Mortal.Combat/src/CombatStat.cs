/*
 * Holds one combatant's authored attributes and its live combat state in a single asset: identity
 * and art references, health and stamina limits, base abilities, NPC action rates, damage and
 * defence modifiers, sounds and effects. Reset copies the default health and stamina into the
 * current values and clears the failure rate and the poison and paralysis accumulators. OnEnable
 * calls Reset, so each load starts from the defaults. The three key methods build text lookup keys
 * from Name.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 戰鬥拉速數值資料 </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/Stat")]
    public class CombatStat : ScriptableObject
    {
        /// <summary>
        /// Name is the last segment of the keys built by the Get…Key methods, so changing it
        /// changes every lookup.
        /// </summary>
        [Label("人物編號")] public string Name;

        [Label("角色Prefab")] public GameObject CharacterPrefab;

        [Label("人物頭像")] [ShowAssetPreview] public Sprite HeadImage;

        /// <summary>
        /// A plain string key for the status portrait, kept apart from CombatAvatar, whose four
        /// keys cover the combat poses.
        /// </summary>
        [Label("狀態人物立繪")] public string AvatarAddressKey;

        [Label("戰鬥立繪")] public CombatEnemyAvatar CombatAvatar;

        [SerializeField] [Label("備註說明")] private string _note;

        [Label("體力最大值")]
        [MinValue(0)]
        public int MaxHealth;

        /// <summary>
        /// The inspector only keeps it at zero or above; Reset copies it into CurrentHealth as it
        /// is, with no comparison against MaxHealth.
        /// </summary>
        [Label("預設體力")]
        [MinValue(0)]
        public int DefaultHealth;

        /// <summary>
        /// Limited to 0–100 in the inspector, while MaxStamina has no upper bound; Reset copies
        /// this value into CurrentStamina.
        /// </summary>
        [Label("預設氣力")] [MinValue(0)] [MaxValue(100)]
        public int DefaultStamina;

        [Label("預設氣力最大值")]
        [MinValue(0)]
        public int MaxStamina;

        /// <summary>
        /// The bar takes its maximum from FloatMaxHealth by name, so renaming that property breaks
        /// the display; the value itself is not clamped in this class.
        /// </summary>
        [ProgressBar("目前體力", "FloatMaxHealth", EColor.Red)]
        public int CurrentHealth;

        [ProgressBar("目前氣力", "FloatMaxStamina", EColor.Green)]
        public int CurrentStamina;

        /// <summary>
        /// ReadOnly blocks only inspector edits; code may still write these values, and Reset sets
        /// them back to zero.
        /// </summary>
        [Label("中毒累積值")] [ReadOnly] public int CurrentPoisonValue;
        [Label("麻痺累積值")] [ReadOnly] public int CurrentParalyzedValue;

        [Label("攻擊失敗率")] [ReadOnly] public float FailureRate;

        private float FloatMaxHealth => (float) MaxHealth;
        private float FloatMaxStamina => (float) MaxStamina;

        [Header("基礎能力值")]
        [Label("體魄")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Strength;

        [Label("內力")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Stamina;

        [Label("輕功")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Dexterity;

        [Label("嘴力")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Talking;

        [Label("防禦")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Defence;

        /// <summary>
        /// Unlike the 0–100 abilities around it, Fate has no inspector range; PoisonResist,
        /// ParalyzedResist and TotalMartial have none either.
        /// </summary>
        [Label("命運")] public int Fate;

        [Label("性情")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Disposition;

        [Label("修養")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Training;

        [Label("道德")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Karma;

        [Label("處世")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Behaviour;

        [Label("刀劍")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Sword;

        [Label("拳掌")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Fist;

        [Label("暗器")]
        [MinValue(0)]
        [MaxValue(100)]
        public int MartialWeapon;

        [Label("內功")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Internal;

        [Label("抗毒")] public int PoisonResist;
        [Label("抗麻")] public int ParalyzedResist;

        [Label("暗器中毒累積值")]
        [MinValue(0)]
        [MaxValue(100)]
        public int WeaponPoisonValue;

        [Label("暗器麻痺累積值")]
        [MinValue(0)]
        [MaxValue(100)]
        public int WeaponParalyzedValue;

        [Label("心相")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Mental;

        [Label("儒學精通")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Confucianism;

        [Label("釋學精通")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Buddhism;

        [Label("道學精通")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Taoism;

        [Label("形意類精通")]
        [MinValue(0)]
        [MaxValue(100)]
        public int Xingyi;

        [Label("全武學點數")] public int TotalMartial;

        [Label("數值平衡")] public CombatStatBalanceData StatBalanceData;

        /// <summary>
        /// Bounded to 0–10, a narrower range than the 0–100 abilities.
        /// </summary>
        [Label("戰術等級")]
        [MinValue(0)]
        [MaxValue(10)]
        public int StrategyLevel;

        [Header("絕招設定")]
        [Label("絕招一")]
        public string UltimateOne;

        /// <summary>
        /// The tooltip says an unset value falls back to UltimateOne; this class does not apply
        /// that fallback itself.
        /// </summary>
        [Label("絕招二")] [Tooltip("無設定會使用絕招一")]
        public string UltimateTwo;

        [Label("絕招三")] [Tooltip("無設定會使用絕招一")]
        public string UltimateThree;

        [SerializeField] [Label("技能")]
        public System.Collections.Generic.List<CombatTalentItem> TalentItems = new System.Collections.Generic.List<CombatTalentItem>();

        /// <summary>
        /// Each rate is limited to 0–1 on its own, and the five are not normalized: their defaults
        /// add to 0.9 + 0.25 + 0.25 + 0.25 + 0.5 = 2.15.
        /// </summary>
        [Header("NPC 攻擊機率")]
        [Label("嘴攻機率")]
        [MinValue(0)]
        [MaxValue(1)]
        public float TalkRate = 0.9f;

        [Label("捅人機率")]
        [MinValue(0)]
        [MaxValue(1)]
        public float AttackRate = 0.25f;

        [Label("暗器機率")]
        [MinValue(0)]
        [MaxValue(1)]
        public float WeaponkRate = 0.25f;

        [Label("絕招機率")]
        [MinValue(0)]
        [MaxValue(1)]
        public float UltimateRate = 0.25f;

        [Label("備揍機率")]
        [MinValue(0)]
        [MaxValue(1)]
        public float BlockRate = 0.5f;

        /// <summary>
        /// Only WeaponHitAddition is bounded (0–100); the modifiers after it have no inspector
        /// range.
        /// </summary>
        [Header("數值補正")]
        [Label("暗器命中補正")]
        [MinValue(0)]
        [MaxValue(100)]
        public int WeaponHitAddition;

        [Label("暗器傷害補正")] public int WeaponDamageAddition;
        [Label("暗器骰子數")] public int WeaponDiceAddition;
        [Label("捅人傷害補正")] public int AttackDamageAddition;
        [Label("捅人骰子數")] public int AttackDiceAddition;
        [Label("血量加成")] public int HealthAddition;
        [Label("備揍減傷補正")] public float BlockAbsorbAddition;
        [Label("備揍迴避補正")] public float BlockDodgeAddition;
        [Label("備揍招架補正")] public float BlockParryAddition;
        [Label("捅人招架補正")] public float AttackParryAddition;
        [Label("絕招補正倍率")] public float UltimateDamageRate;
        [Label("防禦補正")] public int DefenceAddition;

        [Header("聲音設定")]
        [Label("受傷")]
        public SoundData HurtSoundData;

        [Label("死亡")]
        public SoundData DieSoundData;

        [Label("捅人")]
        public SoundData AttackSoundData;

        [Label("暗器")]
        public SoundData WeaponSoundData;

        [Label("備揍")]
        public SoundData BlockSoundData;

        [Label("閃避")]
        public SoundData DodgeSoundData;

        [Label("絕招")]
        public SoundData UltimateSoundData;

        [Header("特效")]
        [Label("備揍")]
        public GameObject BlockVFX;

        [Label("捅人")]
        public CombatVFXItem AttackEffectItem;

        [SerializeField] [Label("暗器")] public CombatVFXItem WeaponEffectItem;
        [SerializeField] [Label("絕招")] public CombatVFXItem UltimateEffectItem;
        [SerializeField] [Label("施展絕招")] public GameObject CastUltimateVFX;

        /// <summary>
        /// Nothing in this class reads this flag.
        /// </summary>
        [Label("忽略普通模式弱化")] public bool IgnoreNormalMode;

        /// <summary>
        /// Unity calls OnEnable when the asset loads, so current values saved into it earlier are
        /// overwritten by the defaults.
        /// </summary>
        private void OnEnable()
        {
            Reset();
        }

        public void Reset()
        {
            // Only these five runtime fields change, and the authored values stay. Because the
            // asset is a shared reference, every holder sees the reset.
            FailureRate = 0f;
            CurrentHealth = DefaultHealth;
            CurrentStamina = DefaultStamina;
            CurrentPoisonValue = 0;
            CurrentParalyzedValue = 0;
        }

        public string GetNameKey()
        {
            // For Name "Enemy01" this returns "CombatCharacter/Name/Enemy01"; the title and legend
            // keys below differ only in the middle segment.
            return $"CombatCharacter/Name/{Name}";
        }

        public string GetTitleKey()
        {
            return $"CombatCharacter/Title/{Name}";
        }

        public string GetLegendKey()
        {
            return $"CombatCharacter/Legend/{Name}";
        }
    }
}
