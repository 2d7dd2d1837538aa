/*
 * Internal weapon contract: Attack toward a Vector3, with a settable target group, damage
 * multiplier and owning Character.
 */
using UnityEngine;

namespace Mortal.Battle
{
    internal interface IWeapon
    {
        WeaponTarget WeaponTarget { get; set; }
        void Attack(Vector3 target);
        float DamageMultiplier { get; set; }
        Character Character { get; set; }
    }
}
