/*
 * Internal weapon contract that attacks a world position, with a settable target kind and damage
 * multiplier.
 */
using UnityEngine;

namespace Mortal.Battle
{
    internal interface IWeapon
    {
        WeaponTarget WeaponTarget { get; set; }
        void Attack(Vector3 target);
        float DamageMultiplier { get; set; }
    }
}
