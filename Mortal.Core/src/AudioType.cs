/*
 * Two integer-backed enums name the game's sound effects and music tracks. Every member carries an
 * OBB.Framework StringValue attribute, which attaches a text key alongside the member's numeric
 * value. The numbers are spaced in bands rather than counted from zero, so a new cue can be added
 * inside a band without moving existing values. Neither enum declares a zero member, so
 * default(SoundEffectType), default(MusicType) or an unset field of either type holds 0, which
 * matches no named cue.
 */
namespace Mortal.Core
{
    /// <summary>
    /// Values fall into bands. Under 100 are the button cues, 1001–1301 the 男 and 女 voice cues, and
    /// 2001–2601 the strike, throw and coin cues. Then come 3000–3060 for the scene actions, 5001
    /// for 藥水_1 and 9001–9003 for the 驚訝 cues. Within a band the last digit numbers the variants,
    /// as 1001–1004 for 男_受傷_1 to 男_受傷_4. A stored integer keeps its meaning only while each member
    /// keeps its value, so renumbering a member maps saved numbers to another cue.
    /// </summary>
    public enum SoundEffectType
    {
        /// <summary>
        /// The text key need not match the member name: ButtonSelect_1 is keyed "ButtonSelect1",
        /// without the underscore. A lookup by string therefore has to compare against the
        /// attribute value, not against ToString() of the member.
        /// </summary>
        [OBB.Framework.Attributes.StringValue("ButtonSelect1")]
        ButtonSelect_1 = 1,

        [OBB.Framework.Attributes.StringValue("ButtonHover1")]
        ButtonHover_1 = 10,
        [OBB.Framework.Attributes.StringValue("ButtonPress1")]
        ButtonPress_1 = 20,
        [OBB.Framework.Attributes.StringValue("ButtonPress2")]
        ButtonPress_2 = 21,
        /// <summary>
        /// The voice cues split by hundreds. 1001–1011 are the 男 hurt and shout cues, 1101–1102 男
        /// death, 1201 女 hurt and 1301 女 death, leaving room for more variants in each hundred.
        /// </summary>
        [OBB.Framework.Attributes.StringValue("MaleHurt1")]
        男_受傷_1 = 1001,
        [OBB.Framework.Attributes.StringValue("MaleHurt2")]
        男_受傷_2 = 1002,
        [OBB.Framework.Attributes.StringValue("MaleHurt3")]
        男_受傷_3 = 1003,
        [OBB.Framework.Attributes.StringValue("MaleHurt4")]
        男_受傷_4 = 1004,
        [OBB.Framework.Attributes.StringValue("MaleShout1")]
        男_大叫_1 = 1011,
        [OBB.Framework.Attributes.StringValue("MaleDie1")]
        男_死亡_1 = 1101,
        [OBB.Framework.Attributes.StringValue("MaleDie2")]
        男_死亡_2 = 1102,
        [OBB.Framework.Attributes.StringValue("FemaleHurt1")]
        女_受傷_1 = 1201,
        [OBB.Framework.Attributes.StringValue("FemaleDie1")]
        女_死亡_1 = 1301,
        [OBB.Framework.Attributes.StringValue("KnifeThrow1")]
        飛刀_1 = 2001,
        [OBB.Framework.Attributes.StringValue("KnifeStab1")]
        捅人_1 = 2011,
        [OBB.Framework.Attributes.StringValue("SwordAttack1")]
        砍人_1 = 2021,
        [OBB.Framework.Attributes.StringValue("Kick1")]
        踢人_1 = 2031,
        [OBB.Framework.Attributes.StringValue("Punch1")]
        揍人_1 = 2041,
        [OBB.Framework.Attributes.StringValue("Punch2")]
        揍人_2 = 2402,
        [OBB.Framework.Attributes.StringValue("AirPuff1")]
        飛走_1 = 2101,
        [OBB.Framework.Attributes.StringValue("FlashImpact1")]
        衝擊_1 = 2111,
        [OBB.Framework.Attributes.StringValue("FlashImpact2")]
        衝擊_2 = 2112,
        [OBB.Framework.Attributes.StringValue("FlashImpact3")]
        衝擊_3 = 2113,
        [OBB.Framework.Attributes.StringValue("FlashImpact4")]
        衝擊_4 = 2114,
        [OBB.Framework.Attributes.StringValue("ThrowCoin1")]
        丟錢_1 = 2501,
        [OBB.Framework.Attributes.StringValue("ThrowCoin2")]
        丟錢_2 = 2502,
        [OBB.Framework.Attributes.StringValue("CoinShake1")]
        錢幣_1 = 2601,
        [OBB.Framework.Attributes.StringValue("AxeChop1")]
        斧頭_1 = 3000,
        [OBB.Framework.Attributes.StringValue("BookOpen1")]
        翻書_1 = 3010,
        [OBB.Framework.Attributes.StringValue("Bubble1")]
        泡泡_1 = 3020,
        [OBB.Framework.Attributes.StringValue("CookKnife1")]
        切菜_1 = 3030,
        [OBB.Framework.Attributes.StringValue("Forge1")]
        鍛造_1 = 3040,
        [OBB.Framework.Attributes.StringValue("KungFu1")]
        練功_1 = 3050,
        [OBB.Framework.Attributes.StringValue("DoorOpen1")]
        開門_1 = 3060,
        [OBB.Framework.Attributes.StringValue("Potion1")]
        藥水_1 = 5001,
        [OBB.Framework.Attributes.StringValue("Surprised1")]
        驚訝_1 = 9001,
        [OBB.Framework.Attributes.StringValue("Surprised2")]
        驚訝_2 = 9002,
        [OBB.Framework.Attributes.StringValue("Surprised3")]
        驚訝_3 = 9003,
    }
    
    /// <summary>
    /// Values are banded by hundreds: 101–160 for the general scene tracks, 201–202 for the 傳奇 pair
    /// and 501–504 for the 決鬥 tracks, with gaps left inside each band. The text keys do not follow
    /// the numbers or names; for example, 標題_2 = 105 is keyed "Title".
    /// </summary>
    public enum MusicType
    {
        [OBB.Framework.Attributes.StringValue("Normal")]
        標題_1 = 101,
        [OBB.Framework.Attributes.StringValue("Intro")]
        莊嚴 = 102,
        [OBB.Framework.Attributes.StringValue("Title")]
        標題_2 = 105,
        [OBB.Framework.Attributes.StringValue("Danger1")]
        危險_1 = 106,
        [OBB.Framework.Attributes.StringValue("Normal")]
        溫馨_1 = 110,
        [OBB.Framework.Attributes.StringValue("Warm1")]
        溫馨_2 = 111,
        [OBB.Framework.Attributes.StringValue("Happy1")]
        快樂 = 112,
        [OBB.Framework.Attributes.StringValue("Quirky1")]
        古怪_1 = 120,
        [OBB.Framework.Attributes.StringValue("Quirky2")]
        古怪_2 = 121,
        [OBB.Framework.Attributes.StringValue("Gloomy1")]
        可怕_1 = 130,
        [OBB.Framework.Attributes.StringValue("Funny1")]
        有趣_1 = 140,
        [OBB.Framework.Attributes.StringValue("Serious1")]
        嚴肅_1 = 150,
        [OBB.Framework.Attributes.StringValue("Sad1")]
        難過_1 = 160,
        [OBB.Framework.Attributes.StringValue("Legend1")]
        傳奇_1 = 201,
        [OBB.Framework.Attributes.StringValue("Legend2")]
        傳奇_2 = 202,
        [OBB.Framework.Attributes.StringValue("Combat1")]
        決鬥 = 501,
        [OBB.Framework.Attributes.StringValue("Boss")]
        決鬥_魔王 = 502,
        [OBB.Framework.Attributes.StringValue("Boss1")]
        決鬥_魔王1 = 503,
        [OBB.Framework.Attributes.StringValue("Boss2")]
        決鬥_魔王2 = 504,
    }
}
