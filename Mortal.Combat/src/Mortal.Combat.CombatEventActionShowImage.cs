/*
 * Shows one or more images by addressable address on top of combat, through the
 * CombatOverlayImageController singleton. All timing, sound and aspect settings are forwarded to
 * its Show routine, and the event waits for Show to finish.
 */
using System.Collections;
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，以 CombatOverlayImageUI 顯示一張或多張圖片。
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/顯示最上層圖片", fileName = "ShowImage")]
    public class CombatEventActionShowImage : CombatEventAction
    {
        /// <summary>
        /// Only affects the inspector. The fade-out and wait-hide fields appear only when _duration
        /// is above 0, because 0 keeps the last image on screen.
        /// </summary>
        private bool HasDuration => _duration > 0f;

        [SerializeField, Label("Addressable 位址 (依序顯示)")]
        private string[] _addresses;

        [SerializeField, Label("每張淡入秒數"), MinValue(0)]
        private float _fadeIn = 0.5f;

        [SerializeField, Label("每張間隔秒數"), MinValue(0)]
        private float _interval = 1f;
        
        [SerializeField, Label("最後停留秒數 (0 = 持續顯示)"), MinValue(0)]
        private float _duration = 2f;

        [SerializeField, Label("淡出秒數"), MinValue(0), ShowIf(nameof(HasDuration))]
        private float _fadeOut = 0.5f;

        [SerializeField, Label("等待隱藏完成"), ShowIf(nameof(HasDuration))]
        private bool _waitHide = true;
        
        [SerializeField, Label("每張載入音效")]
        private SoundData _sound;

        [SerializeField, Label("維持圖片比例")]
        private bool _preserveAspect = true;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var ui = CombatOverlayImageController.Instance;
            // If the scene has no controller, this logs an error and ends the event at once
            // instead of throwing.
            if (ui == null)
            {
                Debug.LogError("場景中沒有 CombatOverlayImageController");
                yield break;
            }

            // Arguments are passed by position, so their order must match Show's parameter list.
            yield return ui.Show(_addresses, _fadeIn, _interval, _duration, _fadeOut, _preserveAspect, _waitHide, _sound);
        }
    }
}
