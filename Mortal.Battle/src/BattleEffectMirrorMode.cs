/*
 * Lists the ways a battle effect can be mirrored, each with an Inspector label; None is 0 and so
 * the default.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleEffectMirrorMode
    {
        [InspectorName("不鏡像")]
        None = 0,
        [InspectorName("縮放翻轉")]
        Scale = 1,
        [InspectorName("旋轉翻轉")]
        Rotate = 2,
        [InspectorName("粒子渲染翻轉")]
        RendererFlip = 3
    }
}
