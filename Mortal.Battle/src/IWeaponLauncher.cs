/*
 * Launch fires toward a Vector3 with a damage multiplier, and SetWeaponTarget sets the
 * WeaponTarget value.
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
