/*
 * A scoring slot that a marble drops into. When it is active and the marble has not scored yet, it
 * marks the marble as scored and adds _score through PinballManager. It also shows a popup and
 * turns off the spring gate collider. Bonus slots also count hits. On exactly the fourth they pay
 * _score times _bonusRate, and each hit asks the manager to check its top bonus.
 */
using UnityEngine;
using NaughtyAttributes;
using System;
using Mortal.Core;


namespace Mortal.Pinball {
    public class ScoreTrigger : MonoBehaviour {
        [SerializeField, Label("分數")] private int _score = 1;
        [SerializeField] private int _index;
        [SerializeField] private bool _triggerBonus;
        [SerializeField] private bool _active;
        [SerializeField] private float _bonusRate = 5;
        [SerializeField] private SoundData _bonusSound;
        /// <summary>
        /// Counts hits while bonus is on; within this class, only ResetBonus clears it.
        /// </summary>
        private int _bonusCount = 0;
        public int Index => _index;
        public int BonusCount => _bonusCount;
        public bool TriggerBonus => _triggerBonus;

        public void AddBonus() {
            _bonusCount++;
        }

        public void ResetBonus() {
            _bonusCount = 0;
        }

        public void SetTriggerBonus(bool state) {
            _triggerBonus = state;
        }

        public void SetActive(bool active) {
            _active = active;
        }

        private void CheckBonus() {
            if (!_triggerBonus) return;
            // Pays only when the count is exactly 4, so later hits pay nothing until ResetBonus.
            // Example: score 10 at rate 5 pays 50.
            if (_bonusCount != 4) return;
            var bonusScore = Mathf.RoundToInt(_score * _bonusRate);
            Debug.Log($"Bonus Score: {bonusScore}");
            PinballManager.Instance.AddScore(bonusScore);
            // 顯示 UI（浮動文字）
            // 計算世界座標
            var pos = transform.position;
            // The bonus popup is raised half a unit above the slot so it does not sit on the
            // normal score popup.
            pos.y += 0.5f;
            DisplayUIManager.Instance.ShowPoint(
                pos,
                bonusScore,
                DisplayTypeEum.Bonus
            );

            // 播放音效
            SoundManager.Instance.PlaySound(_bonusSound.Key);
        }

        private void OnTriggerEnter2D(Collider2D collision) {
            // 尚未啟動
            if (!_active) {
                return;
            }
            if (collision.TryGetComponent(out Marble marble)) {
                // 進入計分後，不再計分
                if (marble.IsScoring) {
                    return;
                }

                marble.SetIsScoring(true);
                Debug.Log($"Score: {_score}");
                PinballManager.Instance.AddScore(_score);

                DisplayUIManager.Instance.ShowPoint(
                    transform.position,
                    _score,
                    DisplayTypeEum.Normal
                );
                // After any score, the spring gate collider is turned off again.
                PinballManager.Instance.EnableSpringGateCollider(false);

                if (_triggerBonus) {
                    AddBonus();
                    CheckBonus();
                    // Passes this slot's position to the manager after the local bonus check.
                    PinballManager.Instance.CheckTopBonus(transform.position);
                }

            }
        }
    }
}
