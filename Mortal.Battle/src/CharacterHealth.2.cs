/*
 * Tracks a character's health between 0 and a maximum made of base data plus a stat-converted
 * bonus. OnEnable computes the bonus, and Start fills health to that maximum. ModifyHealth applies
 * signed deltas, clamps the result and raises OnHealthPctChanged with the new fraction. A debug
 * flag freezes the value but still raises the event.
 */
using System;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
    /// <summary>
    /// 負責角色血量變化
    /// </summary>
    public class CharacterHealth : MonoBehaviour
    {
        #region Parameter

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check. It receives
        /// CurrentHealthPct.
        /// </summary>
        public event Action<float> OnHealthPctChanged = (float a) => { };

        /// <summary>
        /// 基本血量
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("資料")]
        private HealthData _defaultHealth;

        /// <summary>
        /// 加成
        /// </summary>
        [HeaderAttribute("加成")]
        /// <summary>
        /// 數值轉換來源
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換來源")]
        private StatConvertCollectionData _statConvertData;

        /// <summary>
        /// 加成血量
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        private int _defaultAddHealth;

        /// <summary>
        /// 關閉狀態變更
        /// </summary>
        [SerializeField]
        private bool _debug;
        #endregion

        #region Getter

        /// <summary>
        /// 最大血量
        /// </summary>
        public int MaxHealth
        {
            get
            {
                // Includes the bonus, so a bonus recomputed in OnEnable moves the cap without
                // touching CurrentHealth.
                return _defaultHealth.Health + _defaultAddHealth;
            }
        }

        /// <summary>
        /// 當前血量
        /// </summary>
        public int CurrentHealth { get; private set; }

        /// <summary>
        /// 目前血量百分比
        /// </summary>
        public float CurrentHealthPct
        {
            get
            {
                // Uses float division, so 30 of 120 gives 0.25. Before Start, CurrentHealth is 0
                // and the fraction is 0. A MaxHealth of 0 makes the result NaN or infinite.
                return (float)CurrentHealth / MaxHealth;
            }
        }

        /// <summary>
        /// 啟用狀態
        /// </summary>
        public bool IsStarted { get; private set; }

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            CurrentHealth = MaxHealth;
            IsStarted = true;
        }

        private void OnEnable()
        {
            // 設定加成
            if (_statConvertData != null)
            {
                // Runs before Start, so the first fill already includes the bonus. The value is
                // rounded to the nearest int.
                _defaultAddHealth = Mathf.RoundToInt(_statConvertData.GetSummary());
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// 增減
        /// </summary>
        /// <param name="amount"></param> 血量(-)減(+)增
        public void ModifyHealth(int amount)
        {
            if (!_debug)
            {
                CurrentHealth += amount;
                // The clamp comes after the add. With a maximum of 100, 90 + 25 gives 100, and 10
                // - 30 gives 0.
                CurrentHealth = Mathf.Clamp(CurrentHealth, 0, MaxHealth);
            }

            // Raised even when debug mode blocks the change or the value did not move.
            OnHealthPctChanged(CurrentHealthPct);
        }

        public void SetDebug(bool debug)
        {
            _debug = debug;
        }

        public void ResetData()
        {
            // Refills health without raising OnHealthPctChanged.
            CurrentHealth = MaxHealth;
        }

        #endregion
    }
}
