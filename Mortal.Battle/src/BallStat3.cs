/*
 * Ball weapon stats with two optional extras, a splash attack and an area effect, each switched on
 * by its own flag. EnableIf greys out the dependent fields while their flag is off, but the values
 * stay serialized. Code that reads them should check TriggerExpandAttack or TriggerAreaEffect
 * first.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class BallStat3 : BallGeneralStat
    {
        [SerializeField, Label("觸發濺射攻擊"), AllowNesting] private bool _triggerExpandAttack;

        [SerializeField, Label("濺射攻擊傷害"), EnableIf(nameof(_triggerExpandAttack)), MinValue(0), AllowNesting] private int _expandAttackDamage;
		/// <summary>
		/// Probability, from 0 to 1, that the splash applies a status ailment.
		/// </summary>
		[SerializeField, Label("濺射異常狀態發生率"), EnableIf(nameof(_triggerExpandAttack)), MinValue(0), MaxValue(1), AllowNesting] private float _expandEffectRate;

        [SerializeField, Label("觸發範圍效果"), AllowNesting] private bool _triggerAreaEffect;

        [SerializeField, Label("範圍效果異常累積值"), EnableIf(nameof(_triggerAreaEffect)), MinValue(0), AllowNesting] private int _areaEffectValue;
        [SerializeField, Label("範圍效果時間"), EnableIf(nameof(_triggerAreaEffect)), MinValue(0), AllowNesting] private float _areaEffectDuration;

        public bool TriggerExpandAttack => _triggerExpandAttack;
        public int ExpandAttackDamage => _expandAttackDamage;
        public float ExpandEffectRate => _expandEffectRate;

        public bool TriggerAreaEffect => _triggerAreaEffect;
        public int AreaEffectValue => _areaEffectValue;
        public float AreaEffectDuration => _areaEffectDuration;
    }
}
