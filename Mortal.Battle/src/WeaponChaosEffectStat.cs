/*
 * Chaos status settings use only the shared accumulation value and trigger rate, with no extra
 * fields.
 */
using System;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponChaosEffectStat : WeaponEffectStat
    {
    }
}
