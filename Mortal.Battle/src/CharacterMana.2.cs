/*
 * Tracks a character's mana between 0 and a fixed maximum and regenerates it on a timer. While
 * mana is below the maximum, Update adds up frame time. Each time the timer reaches the restore
 * period, it adds a default amount plus a stat-converted bonus through Modify. Modify clamps the
 * result and raises OnManaPctChanged with the new fraction. A debug flag freezes the value but
 * keeps the event firing.
 */
using System;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
    /// <summary>
    /// 負責角色魔力變化
    /// </summary>
    public class CharacterMana : MonoBehaviour
    {
        #region Parameter
        /// <summary>
        /// Starts with an empty handler so Modify can raise it without a null check.
        /// </summary>
        public event Action<float> OnManaPctChanged = (float a) => {};

        /// <summary>
        /// 數值轉換來源
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("資料")]
        private ManaData _maxMana;

        /// <summary>
        /// 數值轉換來源
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        private StatConvertCollectionData _restoreValueConvertData;

        /// <summary>
        /// 加成恢復量
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("加成恢復量")]
        private int _addRetoreValue;

        /// <summary>
        /// 恢復設定
        /// </summary>
        [HeaderAttribute("恢復設定")]
        /// <summary>
        /// 恢復週期秒數
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("恢復週期秒數")]
        private float _restoreRate = 0.5f;

        /// <summary>
        /// 預設恢復量
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("預設恢復量")]
        private int _defaultRetoreValue = 1;

        /// <summary>
        /// 關閉狀態變更
        /// </summary>
        [SerializeField]
        private bool _debug;

        /// <summary>
        /// 恢復計時
        /// </summary>
        private float _currentRestoreTime;

        #endregion

        #region Getter

        /// <summary>
        /// 最大魔力
        /// </summary>
        public int MaxMana
        {
            get
            {
                // Unlike health, the maximum has no bonus; stat conversion only raises the regen
                // amount.
                return _maxMana.Mana;
            }
        }
        /// <summary>
        /// 當前魔力
        /// </summary>
        public int CurrentMana { get; private set; }

        /// <summary>
        /// 目前魔力百分比
        /// </summary>
        public float CurrentManaPct
        {
            get
            {
                // Returns 0 before Start, because CurrentMana begins at 0.
                return (float)CurrentMana / MaxMana;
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
            CurrentMana = MaxMana;
            IsStarted = true;
        }

        private void OnEnable()
        {
            // 設定加成
            if (_restoreValueConvertData != null)
            {
                // Rounded to the nearest int and recomputed on every enable.
                _addRetoreValue = Mathf.RoundToInt(_restoreValueConvertData.GetSummary());
            }
        }

        private void Update()
        {
            // 恢復魔力
            if (CurrentMana < MaxMana)
            {
                // The timer advances only while mana is below the maximum and keeps its partial
                // value while mana is full.
                _currentRestoreTime += Time.deltaTime;
                if (_currentRestoreTime >= _restoreRate)
                {
                    // Resetting to 0 drops any overshoot. With 0.2 s frames and a 0.5 s period,
                    // restores land on every third frame, 0.6 s apart.
                    _currentRestoreTime = 0;
                    // For example, a default of 1 plus a bonus of 2 restores 3 per tick.
                    int restoreValue = _defaultRetoreValue + _addRetoreValue;
                    Modify(restoreValue);
                }
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// 增減
        /// </summary>
        /// <param name="amount"></param> 魔力(-)減(+)增
        public void Modify(int amount)
        {
            if (!_debug)
            {
                CurrentMana += amount;
                // The clamp comes after the add, so 98 + 3 with a maximum of 100 gives 100.
                CurrentMana = Mathf.Clamp(CurrentMana, 0, MaxMana);
            }

            // Raised on every regen tick even in debug mode, because Update keeps calling Modify
            // while mana stays below the maximum.
            OnManaPctChanged(CurrentManaPct);

        }
        #endregion
    }
}
