/*
 * Shows a debuff as an icon and its remaining rounds, written into every text in a list. Setup
 * stores the effect, picks the icon and fills the counts. UpdateEffect refreshes only the counts.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatDebuffStateUI : CombatStateEffectUI
    {
        [SerializeField, Label("預設圖示")] Sprite _defaultIcon = null;

        [Header("物件")]
        [SerializeField, Label("圖示")] Image _iconImage = null;
        [SerializeField, Label("次數文字"), ReorderableList] Text[] _countText = null;

        /// <summary>
        /// 設置技能
        /// </summary>
        public override IEnumerator Setup(CombatStateEffect effect)
        {
            Effect = effect;

            SetIcon();
            UpdateEffect();

            yield return null;
        }

        /// <summary>
        /// 更新 Buff Debuff 當下資訊
        /// </summary>
        public override void UpdateEffect()
        {
            UpdateRemainingCount();
        }

        /// <summary>
        /// 設置圖示
        /// </summary>
        private void SetIcon()
        {
            // The icon image and the count list are both optional, and each is skipped when not
            // assigned.
            if (_iconImage != null)
            {
                // An effect without an icon falls back to the default sprite.
                if (Effect.Icon == null)
                    _iconImage.sprite = _defaultIcon;
                else
                    _iconImage.sprite = Effect.Icon;
            }
        }

        /// <summary>
        /// 更新剩餘回合數
        /// </summary>
        private void UpdateRemainingCount()
        {
            if (_countText != null)
            {
                // Negative rounds mean the debuff has no end and show as ∞: -1 shows ∞, and 3
                // shows 3.
                string remainCountText = Effect.RemainRounds < 0 ? "∞" : $"{Effect.RemainRounds}";
                foreach (Text text in _countText)
                {
                    text.text = remainCountText;
                }
            }
        }

    }
}
