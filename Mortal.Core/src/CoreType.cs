/*
 * Shared enums and one struct define the vocabulary of the game's core data. They cover portrait
 * expressions, named locations, location-event result codes, stat comparisons and groupings,
 * relationship targets, martial categories, stat-check sources, time checks, month stages, save
 * platforms and upgrade items. Most members carry an OBB.Framework StringValue attribute that
 * pairs the numeric value with a text key. Several enums carry no attribute and are known only by
 * number and name. Most enums give explicit values with gaps between groups, so a persisted
 * integer stays stable when a member is added to a group. UnityRandomState holds four integer
 * words of random-generator state in a serializable form.
 */
namespace Mortal.Core
{
    /// <summary>
    /// 人物顯現類型
    /// </summary>
    public enum PortraitType
    {
        /// <summary>
        /// 平常 is 0, so default(PortraitType) and any unset field resolve to it. The hundreds digit
        /// groups related expressions, and the text keys follow the same grouping with a numbered
        /// suffix: 100–101 under "laugh", 200–203 under "nervous", 300–302 under "angry" and
        /// 400–401 under "gloomy".
        /// </summary>
        [OBB.Framework.Attributes.StringValue("normal")]
        平常 = 0,
        [OBB.Framework.Attributes.StringValue("laugh1")]
        笑 = 100,
        [OBB.Framework.Attributes.StringValue("laugh2")]
        大笑 = 101,
        [OBB.Framework.Attributes.StringValue("nervous1")]
        汗 = 200,
        [OBB.Framework.Attributes.StringValue("nervous2")]
        大汗 = 201,
        [OBB.Framework.Attributes.StringValue("nervous3")]
        汗笑 = 202,
        [OBB.Framework.Attributes.StringValue("nervous4")]
        心亂 = 203,
        [OBB.Framework.Attributes.StringValue("angry1")]
        不悅 = 300,
        [OBB.Framework.Attributes.StringValue("angry2")]
        怒 = 301,
        [OBB.Framework.Attributes.StringValue("angry3")]
        爆發 = 302,
        [OBB.Framework.Attributes.StringValue("gloomy1")]
        陰沉 = 400,
        [OBB.Framework.Attributes.StringValue("gloomy2")]
        陰笑 = 401,
        [OBB.Framework.Attributes.StringValue("serious")]
        嚴肅 = 500,
        [OBB.Framework.Attributes.StringValue("hurt")]
        受傷 = 501,
        [OBB.Framework.Attributes.StringValue("revel")]
        陶醉 = 502,
        [OBB.Framework.Attributes.StringValue("shy")]
        害羞 = 503,
        [OBB.Framework.Attributes.StringValue("handsome")]
        英俊 = 504,
        [OBB.Framework.Attributes.StringValue("love")]
        愛情 = 505,
        [OBB.Framework.Attributes.StringValue("silent")]
        無言 = 506,
        [OBB.Framework.Attributes.StringValue("shock")]
        驚嚇 = 507,
        [OBB.Framework.Attributes.StringValue("tired")]
        累 = 508,
        [OBB.Framework.Attributes.StringValue("hurt2")]
        重傷 = 509,
        [OBB.Framework.Attributes.StringValue("suck1")]
        城之內 = 600,
        [OBB.Framework.Attributes.StringValue("suck2")]
        淫蕩 = 601,
        [OBB.Framework.Attributes.StringValue("suck3")]
        舔刀 = 602,
        [OBB.Framework.Attributes.StringValue("suck4")]
        奸笑 = 603,
        [OBB.Framework.Attributes.StringValue("black")]
        黑影 = 604,
        [OBB.Framework.Attributes.StringValue("die")]
        死亡 = 605,
        [OBB.Framework.Attributes.StringValue("sad1")]
        哀 = 700,
        [OBB.Framework.Attributes.StringValue("sad2")]
        泣 = 701,

        /// <summary>
        /// The 特殊 members run 900, 901 and then 903 through 913, so the value cannot be computed
        /// from the member's number. 特殊2 is 901 but 特殊3 is 903.
        /// </summary>
        [OBB.Framework.Attributes.StringValue("special1")]
        特殊1 = 900,
        [OBB.Framework.Attributes.StringValue("special2")]
        特殊2 = 901,
        [OBB.Framework.Attributes.StringValue("special3")]
        特殊3 = 903,
        [OBB.Framework.Attributes.StringValue("special4")]
        特殊4 = 904,
        [OBB.Framework.Attributes.StringValue("special5")]
        特殊5 = 905,
        [OBB.Framework.Attributes.StringValue("special6")]
        特殊6 = 906,
        [OBB.Framework.Attributes.StringValue("special7")]
        特殊7 = 907,
        [OBB.Framework.Attributes.StringValue("special8")]
        特殊8 = 908,
        [OBB.Framework.Attributes.StringValue("special9")]
        特殊9 = 909,
        [OBB.Framework.Attributes.StringValue("special10")]
        特殊10 = 910,
        [OBB.Framework.Attributes.StringValue("special11")]
        特殊11 = 911,
        [OBB.Framework.Attributes.StringValue("special12")]
        特殊12 = 912,
        [OBB.Framework.Attributes.StringValue("special13")]
        特殊13 = 913,



    }

    public enum PositionType
    {
        /// <summary>
        /// 無 is 0, the default, and is the only member with no StringValue attribute. The default
        /// location therefore has no text key, while 1–11 each carry one.
        /// </summary>
        無 = 0,
        [OBB.Framework.Attributes.StringValue("Mall")]
        正心堂 = 1,
        [OBB.Framework.Attributes.StringValue("Center")]
        校場 = 2,
        [OBB.Framework.Attributes.StringValue("Alchemy")]
        煉丹房 = 3,
        [OBB.Framework.Attributes.StringValue("Forge")]
        鍛冶場 = 4,
        [OBB.Framework.Attributes.StringValue("BackMountain")]
        後山 = 5,
        [OBB.Framework.Attributes.StringValue("Room1")]
        弟子房 = 6,
        [OBB.Framework.Attributes.StringValue("Door")]
        大門 = 7,
        [OBB.Framework.Attributes.StringValue("Study")]
        講經堂 = 8,
        [OBB.Framework.Attributes.StringValue("Kitchen")]
        伙房 = 9,
        [OBB.Framework.Attributes.StringValue("Room2")]
        女弟子房 = 10,
        [OBB.Framework.Attributes.StringValue("Secret")]
        神秘房子 = 11,

    }

    /// <summary>
    /// 地點事件的結果類型
    /// </summary>
    public enum PositionEventResultType
    {
        /// <summary>
        /// Each text key is the numeric value written as three zero-padded digits: 正常1 = 1 gives
        /// "001" and 失敗1 = 101 gives "101". The hundreds digit sets the group: 0 for the 正常 pair, 1
        /// for 失敗, 2 for 大失敗, 3 for 成功, 4 for 大成功, 5 for 特殊 and 9 for 其他. No member is 0.
        /// </summary>
        [OBB.Framework.Attributes.StringValue("001")]
        正常1 = 1,
        [OBB.Framework.Attributes.StringValue("002")]
        正常2 = 2,
        [OBB.Framework.Attributes.StringValue("101")]
        失敗1 = 101,
        [OBB.Framework.Attributes.StringValue("102")]
        失敗2 = 102,
        [OBB.Framework.Attributes.StringValue("103")]
        失敗3 = 103,
        [OBB.Framework.Attributes.StringValue("104")]
        失敗4 = 104,

        [OBB.Framework.Attributes.StringValue("201")]
        大失敗1 = 201,
        [OBB.Framework.Attributes.StringValue("202")]
        大失敗2 = 202,
        [OBB.Framework.Attributes.StringValue("203")]
        大失敗3 = 203,

        [OBB.Framework.Attributes.StringValue("301")]
        成功1 = 301,
        [OBB.Framework.Attributes.StringValue("302")]
        成功2 = 302,
        [OBB.Framework.Attributes.StringValue("303")]
        成功3 = 303,

        [OBB.Framework.Attributes.StringValue("401")]
        大成功1 = 401,
        [OBB.Framework.Attributes.StringValue("402")]
        大成功2 = 402,
        [OBB.Framework.Attributes.StringValue("403")]
        大成功3 = 403,
        [OBB.Framework.Attributes.StringValue("404")]
        大成功4 = 404,

        [OBB.Framework.Attributes.StringValue("501")]
        特殊1 = 501,
        [OBB.Framework.Attributes.StringValue("502")]
        特殊2 = 502,
        [OBB.Framework.Attributes.StringValue("503")]
        特殊3 = 503,
        [OBB.Framework.Attributes.StringValue("504")]
        特殊4 = 504,
        [OBB.Framework.Attributes.StringValue("505")]
        特殊5 = 505,
        [OBB.Framework.Attributes.StringValue("901")]
        其他1 = 901,
        [OBB.Framework.Attributes.StringValue("902")]
        其他2 = 902,
        [OBB.Framework.Attributes.StringValue("903")]
        其他3 = 903,
        [OBB.Framework.Attributes.StringValue("904")]
        其他4 = 904,
        [OBB.Framework.Attributes.StringValue("905")]
        其他5 = 905,
        [OBB.Framework.Attributes.StringValue("906")]
        其他6 = 906,
    }

    public enum StatCompareType
    {
        /// <summary>
        /// The text keys are the comparison operator symbols, so a condition written as "&lt;="
        /// corresponds to LessEqual = 3. Values 0–5 are contiguous, with Equal as the default.
        /// </summary>
        [OBB.Framework.Attributes.StringValue("=")] Equal = 0,
        [OBB.Framework.Attributes.StringValue("!=")] NotEqual = 1,
        [OBB.Framework.Attributes.StringValue("<")] Less = 2,
        [OBB.Framework.Attributes.StringValue("<=")] LessEqual = 3,
        [OBB.Framework.Attributes.StringValue(">")] Greater = 4,
        [OBB.Framework.Attributes.StringValue(">=")] GreaterEqual = 5,
    }

    public enum StatGroupType
    {
        /// <summary>
        /// No member is 0, so default(StatGroupType) is not a named grouping. A switch over this
        /// type sees values outside 1–4 only through a cast or an unset field.
        /// </summary>
        Sum = 1,
        Max = 2,
        Min = 3,
        Multiply = 4,
    }

    public enum RelationshipStatType
    {
        /// <summary>
        /// C# reads integer literals with leading zeros as decimal, not octal, so 010 is 10 and 014
        /// is 14; the padding only aligns the block 0–14. Declaration order is not value order:
        /// 401–409 follow 605–609, and 990–991 follow 999. Enum.GetValues returns the members
        /// sorted by value, not in declaration order. The text keys are independent of the numbers;
        /// for example, 葉雲舟 = 7 is keyed "special3".
        /// </summary>
        [OBB.Framework.Attributes.StringValue("sister1")] 小師妹 = 000,
        [OBB.Framework.Attributes.StringValue("brother1")] 大師兄 = 001,
        [OBB.Framework.Attributes.StringValue("brother2")] 二師兄 = 002,
        [OBB.Framework.Attributes.StringValue("brother3")] 三師兄 = 003,
        [OBB.Framework.Attributes.StringValue("brother4")] 四師兄 = 004,
        [OBB.Framework.Attributes.StringValue("master")] 掌門人 = 005,
        [OBB.Framework.Attributes.StringValue("girl1")] 瑞杏 = 006,
        [OBB.Framework.Attributes.StringValue("special3")] 葉雲舟 = 007,
        [OBB.Framework.Attributes.StringValue("girl2")] 葉雲裳 = 008,
        [OBB.Framework.Attributes.StringValue("special4")] 樊嘯天 = 009,
        [OBB.Framework.Attributes.StringValue("special6")] 萬里鵬程 = 010,
        [OBB.Framework.Attributes.StringValue("special1")] 劉顎 = 011,
        [OBB.Framework.Attributes.StringValue("girl4")] 龍湘 = 012,
        [OBB.Framework.Attributes.StringValue("special2")] 龍淵 = 013,

        [OBB.Framework.Attributes.StringValue("special7")] 石公遠 = 014,

        [OBB.Framework.Attributes.StringValue("special102")] 南宮深 = 102,
        [OBB.Framework.Attributes.StringValue("special103")] 南宮淺 = 103,

        [OBB.Framework.Attributes.StringValue("special205")] 尹志平 = 205,
        [OBB.Framework.Attributes.StringValue("special206")] 福韞 = 206,

        [OBB.Framework.Attributes.StringValue("girl5")] 虞小梅 = 605,
        [OBB.Framework.Attributes.StringValue("girl6")] 夏侯蘭 = 606,
        [OBB.Framework.Attributes.StringValue("girl7")] 郁竹 = 607,
        [OBB.Framework.Attributes.StringValue("girl8")] 魏菊 = 608,
        [OBB.Framework.Attributes.StringValue("girl9")] 上官螢 = 609,

        [OBB.Framework.Attributes.StringValue("special401")] 王二壯 = 401,
        [OBB.Framework.Attributes.StringValue("special403")] 趙逵 = 403,
        [OBB.Framework.Attributes.StringValue("special404")] 丹霞子 = 404,
        [OBB.Framework.Attributes.StringValue("special405")] 申屠龍 = 405,
        [OBB.Framework.Attributes.StringValue("special409")] 車軒轅 = 409,

        [OBB.Framework.Attributes.StringValue("special800")] 宋悲 = 800,
        [OBB.Framework.Attributes.StringValue("special808")] 解無塵 = 808,

        [OBB.Framework.Attributes.StringValue("special809")] 李富貴 = 809,
        [OBB.Framework.Attributes.StringValue("special825")] 夏靈犀 = 825,

        [OBB.Framework.Attributes.StringValue("special999")] 瑞笙 = 999,

        [OBB.Framework.Attributes.StringValue("girl2_3_1")] 葉雲啾_1 = 990,

        [OBB.Framework.Attributes.StringValue("girl2_4")] 葉雲啾_2 = 991,

    }


    /// <summary>
    /// 出手方式。
    /// </summary>
    public enum MartialType
    {
        /// <summary>
        /// No explicit values are given, so members take 0 through 8 in declaration order (刀劍 = 0,
        /// 特殊 = 8). Inserting or reordering a member shifts every later number and changes the
        /// meaning of any integer already stored.
        /// </summary>
        刀劍,
        拳掌,
        腿法,
        暗器,
        奇門,
        軟兵器,
        槍棍,
        內功,
        特殊,
    }

    public enum StatCheckType
    {
        /// <summary>
        /// Values 0–16 are explicit and contiguous, with 常數 = 0 as the default. None of these
        /// members carries a text key.
        /// </summary>
        常數 = 0,
        角色數值 = 1,
        好感度 = 2,
        旗標 = 3,
        書籍 = 4,
        雜物 = 5,
        貴重品 = 6,
        隨機值 = 7,
        數值群組 = 8,
        遊戲時間 = 9,
        技能 = 10,
        秘笈等級 = 11,
        已開發項目 = 12,
        開發項目等級 = 13,
        書籍精通 = 14,
        風雲史 = 15,
        條件設定 = 16,
    }

    public enum MartialLevelupStatType 
    {
        /// <summary>
        /// Values start at 1 with no zero member. Values 1, 2, 4, 5 and 6 use the same numbers and
        /// names as in StatCheckType: 角色數值, 好感度, 書籍, 雜物 and 貴重品. Value 3 and values 7–10 differ, so
        /// a numeric cast between the two enums keeps its meaning only for those five shared
        /// values.
        /// </summary>
        角色數值 = 1,
        好感度 = 2,
        天賦 = 3,
        書籍 = 4,
        雜物 = 5,
        貴重品 = 6,
        儒學秘笈 = 7,
        道學秘笈 = 8,
        釋學秘笈 = 9,
        形意拳秘笈 = 10,
    }

    public enum TimeCheckType
    {
        /// <summary>
        /// Values are 1–3 with no zero member, so an unset TimeCheckType is 0 and matches none of
        /// 特定, 區間 or 週期.
        /// </summary>
        特定 = 1,
        區間 = 2,
        週期 = 3,
    }

    /// <summary>
    /// 月份的分期
    /// </summary>
    public enum MonthStageType
    {
        /// <summary>
        /// The three stages are numbered 1–3 in the order 上旬, 中旬, 下旬. There is no zero member, so
        /// default(MonthStageType) names no stage.
        /// </summary>
        上旬 = 1,
        中旬 = 2,
        下旬 = 3,
    }



    /// <summary>
    /// Unity內Random狀態（s0,s1,s2,s3）
    /// </summary>
    [System.Serializable]
    public struct UnityRandomState
    {
        /// <summary>
        /// The four ints are public fields of a [Serializable] struct, so serializers that handle
        /// serializable types can write the random-generator state and hold it by value. Assigning
        /// the struct copies all four fields, so a saved copy does not change when the original
        /// changes.
        /// </summary>
        public int s0;
        public int s1;
        public int s2;
        public int s3;
    }

    public enum SavePlatformType
    {
        /// <summary>
        /// Values are implicit: Local = 0, which is also the default, and Steam = 1.
        /// </summary>
        Local,
        Steam,
    }

    public enum UpgradeItemType
    {
        /// <summary>
        /// Values form two groups, 1–2 and 11–15, with nothing at 0 or 3–10. An integer in those
        /// gaps, including the default 0, names no item.
        /// </summary>
        毒術 = 1,
        煉丹 = 2,
        平射 = 11,
        拋射 = 12,
        陷阱 = 13,
        武器 = 14,
        防具 = 15,
    }
}
