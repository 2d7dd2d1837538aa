/*
 * Shows one buff as a localized name and type plus a row of round markers, and moves its panel for
 * cast animations. Setup rebuilds the markers from the effect, then waits for the panel to reach
 * its origin. UpdateEffect greys out markers for rounds already spent. Cast shifts the panel by a
 * set offset and CastFinish moves it back to its origin.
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
    public class CombatBuffStateUI : CombatStateEffectUI
    {
        [Header("設定")]
        [SerializeField, Label("發動時的移動量")] Vector3 _movePosition = Vector3.zero;

        [Header("物件")]
        [SerializeField] Text _nameText;
        [SerializeField] Text _typeText;
        [SerializeField] Transform _pointTransform;
        [SerializeField] Sprite _blankPoint;
        [SerializeField] Sprite _activePoint;
        [SerializeField] MovePanel _movePanel;

        /// <summary>
        /// Highest RemainRounds seen across Setup calls on this object. It only grows, and it sets
        /// how many markers are built.
        /// </summary>
        private int _maxRemainCount;
        List<Image> _pointList;

        /// <summary>
        /// 設置技能
        /// </summary>
        /// <param name="effect"></param>
        public override IEnumerator Setup(CombatStateEffect effect)
        {
            Effect = effect;

            if (effect.RemainRounds > _maxRemainCount)
                _maxRemainCount = effect.RemainRounds;
            _nameText.text = Mortal.Core.LocalizationManager.Instance.LocaleResolver.GetString(Effect.GetNameKey());
            // The type label key ends in the buff type's integer value.
            string typeText = Mortal.Core.LocalizationManager.Instance.LocaleResolver.GetString(string.Format("CombatInfo/buff_{0}", (int)effect.BuffType));
            _typeText.text = typeText;

            _pointList = new List<Image>();
            //清除
            foreach (Transform t in _pointTransform)
            {
                // Destroy takes effect at the end of the frame, so the old markers still count as
                // children until then; the new ones are parented after them.
                Destroy(t.gameObject);
            }
            //產生
            for (int i = 0; i < _maxRemainCount; i++)
            {
                GameObject go = new GameObject($"point_{i}");
                go.transform.SetParent(_pointTransform, false);
                Image image = go.AddComponent<Image>();
                // Every marker starts active, and UpdateRemainingCount then blanks the spent ones.
                image.sprite = _activePoint;
                image.SetNativeSize();
                _pointList.Add(image);
            }

            UpdateEffect();
            UpdateRemainingCount();
            //移動到指定位置
            Coroutine moveRoutine = StartCoroutine(_movePanel.MoveToOrigin(false));
            yield return moveRoutine;
        }

        public override IEnumerator Cast()
        {
            // A zero offset skips the move, so Cast then just waits one frame.
            if (_movePosition != Vector3.zero)
            {
                yield return _movePanel.LocalMoveTo(_movePosition, 0.15f, DG.Tweening.Ease.InBack);
            }

            yield return null;
        }

        public override IEnumerator CastFinish()
        {
            yield return _movePanel.MoveToOrigin(false);
        }

        /// <summary>
        /// 更新 Buff Debuff 當下資訊
        /// </summary>
        public override void UpdateEffect()
        {
            UpdateRemainingCount();
        }

        /// <summary>
        /// 更新剩餘回合數
        /// </summary>
        private void UpdateRemainingCount()
        {
            int remainCount = Effect.RemainRounds;
            if (remainCount >= 0)
            {
                // Walks down from the last marker to the remaining count. With 5 markers and 3
                // rounds left, markers 4 and 3 turn blank and 0–2 stay active. A negative count
                // leaves every marker as it is.
                for (int i = _maxRemainCount - 1; i >= remainCount; i--)
                {
                    var point = _pointList[i];
                    point.sprite = _blankPoint;
                }
            }
        }

    }
}
