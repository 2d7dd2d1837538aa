/*
 * Fate point rules, each shown under a Chinese InspectorName label in the Inspector.
 */
using UnityEngine;

namespace Mortal.Core
{
    public enum FateBonusRule
    {
        [InspectorName("只能增加(減少只能退回本次加的點)")]
        OnlyIncrease,
        [InspectorName("雙向自由(兩極屬性)")]
        TwoWay,
        [InspectorName("每次操作都扣點(不歸還)")]
        PayEveryStep,
    }
}
