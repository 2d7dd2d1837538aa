/*
 * Drives the scene's overlay image controller when the base trigger fires. In show mode it loads
 * the listed addresses and fades them in one by one, using the configured timings and sound. In
 * hide mode it fades out the listed images. It can then play a VFX on a chosen side, and Remove
 * can fade the shown images out again when that option is set.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// 顯示/隱藏最上層戰鬥圖片 (Addressable 載入)
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/顯示或隱藏最上層圖片", fileName = "C_Effect_106")]
    public class C_Effect_106 : C_Effect_Base
    {
        private enum ImageMode { 顯示, 隱藏 }

        [Header("圖片設定"), SerializeField, Label("模式")] private ImageMode _mode;
        [SerializeField, Label("Addressable 位址 (顯示: 依序顯示 / 隱藏: 空白 = 全部)")] private string[] _addresses;
        [SerializeField, Label("每張淡入秒數"), MinValue(0), ShowIf(nameof(IsShow))] private float _fadeIn = 0.5f;
        [SerializeField, Label("每張間隔秒數"), MinValue(0), ShowIf(nameof(IsShow))] private float _interval = 1f;
        [SerializeField, Label("最後停留秒數 (0 = 持續顯示)"), MinValue(0), ShowIf(nameof(IsShow))] private float _duration = 2f;
        [SerializeField, Label("淡出秒數"), MinValue(0)] private float _fadeOut = 0.5f;
        [SerializeField, Label("每張載入音效"), ShowIf(nameof(IsShow))] private SoundData _sound;
        /// <summary>
        /// Only offered in show mode with a non-zero stay time, since a duration of 0 keeps the
        /// images on screen.
        /// </summary>
        [SerializeField, Label("等待隱藏完成"), ShowIf(nameof(IsShowWithDuration))] private bool _waitHide = true;
        [SerializeField, Label("維持圖片比例"), ShowIf(nameof(IsShow))] private bool _preserveAspect = true;
        [SerializeField, Label("狀態移除時隱藏"), ShowIf(nameof(IsShow))] private bool _hideOnRemove = false;

        [Header("特效設定"), SerializeField, Label("施展特效 (圖片處理完成後)")] private bool _castVFX;
        [SerializeField, Label("特效對象"), ShowIf(nameof(_castVFX))] private CombatCharacterType _vfxCharacter = CombatCharacterType.我方;
        [SerializeField, Label("特效"), ShowIf(nameof(_castVFX))] private CombatVFXItem _vfxItem;

        private bool IsShow => _mode == ImageMode.顯示;
        private bool IsShowWithDuration => IsShow && _duration > 0f;

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            CombatOverlayImageController overlay = CombatOverlayImageController.Instance;

            // With no controller in the scene it logs an error and stops, so the VFX step below is
            // skipped as well.
            if (overlay == null)
            {
                Debug.LogError("場景中沒有 " + nameof(CombatOverlayImageController));
                yield break;
            }

            if (_mode == ImageMode.顯示)
            {
                yield return overlay.Show(_addresses, _fadeIn, _interval, _duration, _fadeOut, _preserveAspect, _waitHide, _sound);
            }
            else
            {
                yield return overlay.Hide(_addresses, _fadeOut);
            }

            // Runs only after Show or Hide has finished, and needs both the toggle and a non-null
            // item.
            if (_castVFX && _vfxItem != null)
            {
                yield return HandleVfxItem(GetController(_vfxCharacter, param), _vfxItem, param);
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // Hides only in show mode with _hideOnRemove set and a non-empty address list, so the
            // hide-all form that an empty list gives is never used here.
            if (_mode == ImageMode.顯示 && _hideOnRemove && _addresses != null && _addresses.Length > 0 && CombatOverlayImageController.Instance != null)
            {
                yield return CombatOverlayImageController.Instance.Hide(_addresses, _fadeOut);
            }
        }
    }
}
