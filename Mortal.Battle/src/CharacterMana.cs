/*
 * Tracks mana with a maximum from mana data and fills it in Start. While mana is below the
 * maximum, Update accumulates a timer and adds the default plus bonus restore value through Modify
 * every _restoreRate seconds. Modify clamps to 0..MaxMana and raises the percentage event; in
 * debug mode the value is left unchanged, but the event still fires.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterMana : MonoBehaviour
    {
        [SerializeField]
        [NaughtyAttributes.Label("資料")]
        private ManaData _maxMana;

        [Header("恢復設定")]
        [SerializeField]
        [NaughtyAttributes.Label("恢復週期秒數")]
        private float _restoreRate = 0.5f;
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        private Core.StatConvertCollectionData _restoreValueConvertData;
        [SerializeField]
        [NaughtyAttributes.Label("預設恢復量")]
        private int _defaultRetoreValue = 1;
        [SerializeField]
        [NaughtyAttributes.Label("加成恢復量")]
        private int _addRetoreValue;

        [SerializeField]
        private bool _debug;

        public event Action<float> OnManaPctChanged = (a) => { };

        public int MaxMana { get => _maxMana.Mana; }
        public int CurrentMana { get; private set; }
        public bool IsStarted { get; private set; }
        public float CurrentManaPct { get => CurrentMana / (float)MaxMana; }

        /// <summary>
        /// The timer only runs while mana is below the maximum.
        /// </summary>
        private float _currentRestoreTime;

        private void Start()
        {
            CurrentMana = MaxMana;

            IsStarted = true;
        }

        private void OnEnable()
        {
            if (_restoreValueConvertData != null)
                _addRetoreValue = Mathf.RoundToInt(_restoreValueConvertData.GetSummary());
        }

        private void Update()
        {
            if (CurrentMana < MaxMana)
            {
                _currentRestoreTime += Time.deltaTime;
                if (_currentRestoreTime >= _restoreRate)
                {
                    // Leftover time is dropped rather than carried over: with a 0.5 second period,
                    // a frame reaching 0.52 loses 0.02.
                    _currentRestoreTime = 0f;
                    // Default 1 plus bonus 2 restores 3 mana per period.
                    var value = _defaultRetoreValue + _addRetoreValue;
                    Modify(value);
                }
            }
        }

        public void Modify(int amount)
        {
            if (!_debug)
            {
                CurrentMana += amount;
                CurrentMana = Mathf.Clamp(CurrentMana, 0, MaxMana);
            }

            OnManaPctChanged(CurrentManaPct);
        }
    }
}
