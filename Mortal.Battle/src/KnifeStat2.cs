/*
 * Knife weapon stats that add an optional diffusion attack and a stagger chance from 0 to 1. The
 * diffusion damage can only be edited while _diffusion is checked, and it is stored as a float.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>飛碟數值</summary>
    [Serializable]
    public class KnifeStat2 : WeaponGeneralStat
    {
		[SerializeField, Label("觸發爆散攻擊"), AllowNesting] private bool _diffusion;
		[SerializeField, Label("觸發爆散攻擊"), EnableIf(nameof(_diffusion)), MinValue(0), AllowNesting] private float _diffustionDamage;
		[SerializeField, Label("硬直發生率"), MinValue(0), MaxValue(1), AllowNesting] private float _stiffRate;

        public bool Diffusion => _diffusion;
        public float DiffusionDamage => _diffustionDamage;
        public float StiffRate => _stiffRate;
    }
}
