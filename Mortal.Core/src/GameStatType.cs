/*
 * Names every game stat with a numeric id and a string key, which appears in lowercase and, for
 * multi-word keys, hyphenated. The values are explicit and grouped in separate numeric blocks, so
 * they are not contiguous.
 */
using UnityEngine;
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    public enum GameStatType
    {
        /// <summary>
        /// Values 0 through 34 run without gaps.
        /// </summary>
        [StringValue("life")]    體力 = 0,
        [StringValue("stamina")] 內力 = 1,
        [StringValue("dexterity")] 輕功 = 2,
        [StringValue("money")] 銀兩 = 3,
        [StringValue("charisma")] 魅力 = 4,
        [StringValue("literacy")] 學問 = 5,
        [StringValue("mental")] 心理衛生 = 6,
        [StringValue("fate")] 命運 = 7,
        [StringValue("disposition")] 性情 = 8,
        [StringValue("behaviour")] 處世 = 9,
        [StringValue("training")] 修養 = 10,
        [StringValue("karma")] 道德 = 11,
        [StringValue("talking")] 嘴力 = 12,
        [StringValue("faction")] 門派規模 = 13,
        [StringValue("fame")] 門派名聲 = 14,
        [StringValue("people")] 門派人數 = 15,
        [StringValue("team")] 向心力 = 16,
        [StringValue("weapon")] 鍛造 = 17,
        [StringValue("poison")] 毒藥 = 18,
        [StringValue("action")] 行動次數 = 19,
        [StringValue("contribution")] 個人貢獻度 = 20,
        [StringValue("cook")] 廚藝 = 21,
        [StringValue("poison-resistance")] 抗毒 = 22,
        [StringValue("paralysis-resistance")] 抗麻 = 23,
        [StringValue("title")] 稱號 = 24,
        [StringValue("lover")] 愛人 = 25,
        [StringValue("add-action-1")] 額外行動次數_1 = 26,
        [StringValue("girl")] 娘化 = 27,
        /// <summary>
        /// The key "internal" is distinct from the "m-internal" key at 107.
        /// </summary>
        [StringValue("internal")] 陰陽內功 = 28,
        [StringValue("combat-defence")] 防禦 = 29,
        [StringValue("change-heart")] 變心 = 30,
        [StringValue("martial-point")] 武學點數 = 31,
        [StringValue("total-martial-point")] 全武學點數 = 32,
        [StringValue("assets")] 門派資產 = 33,
        [StringValue("faction-contribution")] 門派貢獻 = 34,

        /// <summary>
        /// No member has value 35, so casting 35 to this enum gives an unnamed value.
        /// </summary>
        [StringValue("total-weapon-point")] 全鍛造點數 = 36,
        [StringValue("total-poison-point")] 全毒藥點數 = 37,
        [StringValue("total-contribution")] 全貢獻度 = 38,
        [StringValue("add-action-2")] 額外行動次數_2 = 39,
        [StringValue("add-action-3")] 額外行動次數_3 = 40,

        /// <summary>
        /// Values 100–107 hold the martial-art categories; their keys share the "m-" prefix.
        /// </summary>
        [StringValue("m-sword")] 武功刀劍 = 100,
        [StringValue("m-projectile")] 武功暗器 = 101,
        [StringValue("m-fist")] 武功拳掌 = 102,
        [StringValue("m-leg")] 武功腿法 = 103,
        [StringValue("m-odd")] 武功奇門 = 104,
        [StringValue("m-soft")] 武功軟兵器 = 105,
        [StringValue("m-stick")] 武功槍棍 = 106,
        [StringValue("m-internal")] 武功內功 = 107,

        /// <summary>
        /// Values 201–203 form their own block.
        /// </summary>
        [StringValue("confucianism")] 儒學 = 201,
        [StringValue("taoism")] 道學 = 202,
        [StringValue("buddhism")] 佛學 = 203,


        /// <summary>
        /// 301 stands alone.
        /// </summary>
        [StringValue("default-battle-hp")] 戰役預設血量 = 301,

        /// <summary>
        /// Values 401 and 402 end the enum.
        /// </summary>
        [StringValue("combat-attack-dice")] 攻擊爆擊 = 401,
        [StringValue("combat-weapon-dice")] 暗器爆擊 = 402,
    }
}
