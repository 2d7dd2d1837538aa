/*
 * Holds an attack effect prefab reference assigned in the inspector.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponParticle : MonoBehaviour
    {
        public GameObject AttackEffectPrefab;
    }
}
