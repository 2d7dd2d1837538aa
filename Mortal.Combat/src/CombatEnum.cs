/*
 * Enumerations used across combat code for action outcomes, action kinds, triggers, sides, stats,
 * damage, effect positions, dialogue speakers and crazy modes. Several start at 1 or at grouped
 * offsets, and CombatActionType carries StringValue attributes holding string keys.
 */
using OBB.Framework.Attributes;

namespace Mortal.Combat
{
    public enum CombatActionResultType
    {
        /// <summary>
        /// Members have no explicit values, so they run from 0 in declaration order, with 正常 at 0
        /// and 毒素死亡 at 7.
        /// </summary>
        正常,
        自動攻擊,
        無氣力,
        無法動作,
        行動失敗,
        絕對先制攻擊,
        使用暗器失敗,
        毒素死亡,
    }

    /// <summary>
    /// 動作類型
    /// </summary>
    public enum CombatActionType
    {
        [StringValue("none")]
        無動作,
        [StringValue("curse")]
        嘴砲,
        [StringValue("stab")]
        捅人,
        [StringValue("weapon")]
        暗器,
        [StringValue("block")]
        備揍,
        /// <summary>
        /// 絕招1 to 絕招3 share the string "ultimate", so that string alone does not tell the three
        /// apart.
        /// </summary>
        [StringValue("ultimate")]
        絕招1,
        [StringValue("ultimate")]
        絕招2,
        [StringValue("ultimate")]
        絕招3,
    }

    /// <summary>
    /// 觸發類型
    /// </summary>
    public enum CombatActionTriggerType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 of this type matches no named member.
        /// </summary>
        動作開始前 = 1,
        動作開始後,
        被攻擊後,
        回合結束後,
        初始化動作,
        回合結束前,
    }

    public enum CombatCharacterType
    {
        我方=1,
        敵方=2,
    }

    public enum CombatPlayerRootType
    {
        Sprite,
        MaxModel,
    }

    /// <summary>
    /// 戰鬥狀態觸發方式
    /// </summary>
    public enum CombatStateType
    {
        Buff = 1,
        Debuff,
        Support,
    }

    /// <summary>
    /// 狀態類型
    /// </summary>
    public enum CombatStateEffectType
    {
        常駐 = 1,
        倒數效果,
        倒數觸發,
        次數,
    }

    /// <summary>
    /// 牌型類型
    /// </summary>
    public enum CombatBuffStateType
    {
        暗器 = 1,
        技能,
        特殊,
    }

    public enum CombatStatType
    {
        體力 = 1,
        內力,
        輕功,
        暗器,
        拳掌,
        刀劍,

        /// <summary>
        /// Stats are grouped in blocks by hundreds: 1 to 6, 100 to 109, 200 to 206, 301 to 307, 401
        /// to 405, and 501 alone, so integer division by 100 gives the block.
        /// </summary>
        嘴力 = 100,
        抗毒,
        抗麻,
        毒藥,
        麻痺,
        心相,
        儒學,
        釋學,
        道學,
        形意,

        防禦 = 200,
        命中,
        暗器命中,
        迴避,
        捅人格檔,
        備揍格檔,
        傷害減免,

        暗器傷害 = 301,
        嘴功傷害,
        所有傷害,
        額外暗器骰,
        額外武器骰,
        捅人傷害,
        絕招傷害,

        嘴攻機率 = 401,
        捅人機率,
        暗器機率,
        備揍機率,
        絕招機率,
        命運 = 501,
    }


    /// <summary>
    /// 戰鬥的傷害型態
    /// </summary>
    public enum CombatDamageType
    {
        血量 = 1,
        氣力
    }

    public enum CombatVFXPosition
    {
        /// <summary>
        /// The two groups start at 10 and 20, so matching entries differ by exactly 10; e.g. 自身頭部
        /// is 12 and 敵人頭部 is 22.
        /// </summary>
        自身打擊點 = 10,
        自身武器發射點,
        自身頭部,
        自身防禦點,

        敵人打擊點 = 20,
        敵人武器發射點,
        敵人頭部,
        敵人防禦點,
    }
    
    /// <summary>
    /// 對話類型
    /// </summary>
    public enum CombatDialogCharacterType
    {
        我方 = 1,
        我方心想,
        敵方,
        敵方心想,
        我方第三者,
        我方第三者心想,
        敵方第三者,
        敵方第三者心想,
        旁白,
    }

    public enum CombatCrazyMode
    {
        None,
        Attack,
        AttackWeapon,
        Weapon,
        Block,
        Talk,
        Ultimate
    }
}
