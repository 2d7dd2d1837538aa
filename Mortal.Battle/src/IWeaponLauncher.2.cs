/*
 * Launches toward a world position with a damage multiplier, and sets which WeaponTarget it
 * applies to.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public interface IWeaponLauncher
    {
        void Launch(Vector3 target, float damageMultiplier);
        void SetWeaponTarget(WeaponTarget target);
    }
}
