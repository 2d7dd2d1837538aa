/*
 * Supplies the impact force MeleeWeapon.HitTarget applies along the hit direction when no explicit
 * force is given.
 */
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    public class MeleeForceStatController : MonoBehaviour, IMeleeForceStat
    {
        [SerializeField]
        private float _force = 10;

        public float Force => _force;
    }
}
