/*
 * Hides overlay images through the scene's CombatOverlayImageController singleton and waits for
 * the coroutine it returns for the fade-out.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// 隱藏最上層圖片。<see cref="_addresses"/> 可指定多個 Addressable 位址；
    /// 留空時隱藏目前全部圖片。
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/隱藏最上層圖片", fileName = "HideImage")]
    public class CombatEventActionHideImage : CombatEventAction
    {
        [SerializeField, Label("Addressable 位址 (空白 = 全部)")] private string[] _addresses;
        [SerializeField, Label("淡出秒數"), MinValue(0f)] private float _fadeOut = 0.5f;

        public override IEnumerator Action(CombatManager combatManager)
        {
            CombatOverlayImageController ov = CombatOverlayImageController.Instance;
            // With no controller in the scene, the action logs an error and ends at once instead
            // of waiting.
            if (ov == null)
            {
                Debug.LogError("場景中沒有 CombatOverlayImageController");
                yield break;
            }
            yield return ov.Hide(_addresses, _fadeOut);
        }
    }
}
