/*
 * Ball weapon stats that add an instant-kill rate, entered as a probability from 0 to 1.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class BallStat2 : BallGeneralStat
    {
		[SerializeField, Label("一擊必殺率"), MinValue(0), MaxValue(1), AllowNesting] private float _criticalDieRate;

        public float CriticalDieRate => _criticalDieRate;
    }
}
