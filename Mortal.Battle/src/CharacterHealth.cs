/*
 * Holds a character's hit points. The maximum comes from health data plus a bonus that OnEnable
 * may recompute from stat conversion data. Start fills health to the maximum. ModifyHealth adds a
 * signed amount, clamps the result to 0..MaxHealth and always raises the percentage event, even in
 * debug mode, where the value stays unchanged.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterHealth : MonoBehaviour
    {
        [SerializeField]
        [NaughtyAttributes.Label("資料")]
        private HealthData _defaultHealth;

        [Header("加成")]
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換來源")]
        private Core.StatConvertCollectionData _statConvertData;
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        private int _defaultAddHealth;

        [SerializeField]
        private bool _debug;

        public event Action<float> OnHealthPctChanged = (a) => { };

        public int MaxHealth { get => _defaultHealth.Health + _defaultAddHealth; }
        public int CurrentHealth { get; private set; }
        public bool IsStarted { get; private set; }
        public float CurrentHealthPct { get => CurrentHealth / (float)MaxHealth; }

        private void Start()
        {
            CurrentHealth = MaxHealth;

            IsStarted = true;
        }

        private void OnEnable()
        {
            if (_statConvertData != null)
                _defaultAddHealth = Mathf.RoundToInt(_statConvertData.GetSummary());
        }

        public void ModifyHealth(int amount)
        {
            if (!_debug)
            {
                CurrentHealth += amount;
                // 30 of 100 health with −50 ends at 0, and +90 ends at 100.
                CurrentHealth = Mathf.Clamp(CurrentHealth, 0, MaxHealth);
            }
            OnHealthPctChanged(CurrentHealthPct);
        }

        public void SetDebug(bool debug)
        {
            _debug = debug;
        }

        public void ResetData()
        {
            CurrentHealth = MaxHealth;
        }
    }
}
