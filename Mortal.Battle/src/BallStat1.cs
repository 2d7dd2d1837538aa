/*
 * Ball weapon stats with an optional area effect. The damage and duration fields can only be
 * edited in the inspector while _triggerAreaEffect is checked, but they keep their stored values
 * when it is unchecked.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class BallStat1 : BallGeneralStat
    {
		[SerializeField, Label("產生範圍效果"), AllowNesting] private bool _triggerAreaEffect;

		[SerializeField, Label("範圍效果傷害"), MinValue(0), EnableIf(nameof(_triggerAreaEffect)), AllowNesting] private int _areaEffectDamage;
		[SerializeField, Label("範圍效果時間"), MinValue(0), EnableIf(nameof(_triggerAreaEffect)), AllowNesting] private float _areaEffectDuration;

        public bool TriggerAreaEffect => _triggerAreaEffect;

        public int AreaEffectDamage => _areaEffectDamage;

        public float AreaEffectDuration => _areaEffectDuration;
    }
}
