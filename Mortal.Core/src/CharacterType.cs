/*
 * Gives each game character a numeric id and a lowercase string key through StringValue
 * attributes. Every value is set explicitly, and the values are not contiguous, so code must not
 * rely on enum ordinals or member counts. Other enums copy values from here, as
 * BattleSkillType.大師兄 does.
 */
using UnityEngine;
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    public enum CharacterType
    {
        /// <summary>
        /// Values 0 through 33 run without gaps; each member also carries a distinct string key.
        /// </summary>
        [StringValue("player")]       主角      = 0,
        [StringValue("brother1")]     大師兄  = 1,
        [StringValue("brother2")]     二師兄  = 2,
        [StringValue("brother3")]     三師兄  = 3,
        [StringValue("brother4")]     四師兄  = 4,
        [StringValue("master")]       掌門人   = 5,
        [StringValue("sister1")]      小師妹  = 6,
        [StringValue("stranger1")]    路人    = 7,
        [StringValue("stranger2")]    路人2    = 8,
        [StringValue("trainee1")]     弟子甲    = 9,
        [StringValue("trainee2")]     弟子乙    = 10,
        [StringValue("trainee3")]     弟子丙    = 11,
        [StringValue("snake1")]       蛇       = 12,
        [StringValue("beggar1")]      乞丐甲    = 13,
        [StringValue("beggar2")]      乞丐乙    = 14,
        [StringValue("ranger1")]      大俠甲    = 15,
        [StringValue("ranger2")]      大俠乙    = 16,
        [StringValue("ranger3")]      大俠丙    = 17,
        [StringValue("special1_1")]   玄衣少年  = 18,
        [StringValue("waiter1")]      店小二    = 19,
        /// <summary>
        /// Keys ending in _1 and _2 sit on adjacent values here: 20 and 21.
        /// </summary>
        [StringValue("special2_1")]   龍大俠_隱    = 20,
        [StringValue("special2_2")]   龍大俠    = 21,
        [StringValue("girl1")]        瑞杏      = 22,
        [StringValue("lee1")]         李大夫    = 23,
        [StringValue("chao1")]        趙大媽    = 24,
        [StringValue("special3_1")]   斗笠人    = 25,
        [StringValue("special3_2")]   葉雲舟    = 26,
        [StringValue("badguy1")]      歹人甲    = 27,
        [StringValue("badguy2")]      歹人乙    = 28,
        [StringValue("badguy3")]      歹人丙    = 29,
        [StringValue("girl2_1")]      葉雲裳_隱    = 30,
        [StringValue("girl2_2")]      葉雲裳    = 31,
        [StringValue("big_trainee_1")]      唐大鯨_隱    = 32,
        [StringValue("big_trainee_2")]      唐大鯨    = 33,
        /// <summary>
        /// After 33 the values jump to separate blocks starting at 1001, 1011, 3001, 3011, 5001,
        /// 5011, 5021 and 5032.
        /// </summary>
        [StringValue("mask1")]          蒙面人甲    = 1001,
        [StringValue("mask2")]          蒙面人乙    = 1002,
        [StringValue("mask3")]          蒙面人丙    = 1003,
        [StringValue("trainee_girl1")]  女弟子甲    = 1011,
        [StringValue("trainee_girl2")]  女弟子乙    = 1012,
        [StringValue("trainee_girl3")]  女弟子丙    = 1013,
        [StringValue("girl3")]          夏浴蓮    = 3001,
        [StringValue("girl4_1")]        龍湘_隱        = 3011,
        [StringValue("girl4_2")]        龍湘        =   3012,
        [StringValue("special4")]       樊嘯天    = 5001,
        [StringValue("special5_1")]     崑崙奴_隱  = 5011,
        [StringValue("special5_2")]     崑崙奴    = 5012,
        [StringValue("special6_1")]     萬里鵬程_隱  = 5021,
        [StringValue("special6_2")]     萬里鵬程    = 5022,
        /// <summary>
        /// special1_2 sits at 5032, far from special1_1 at 18, so a key's _1/_2 suffix does not
        /// imply adjacent numbers.
        /// </summary>
        [StringValue("special1_2")]     劉顎    = 5032,

    }
}
