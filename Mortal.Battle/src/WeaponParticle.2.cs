/*
 * Holds an attack effect prefab, assigned in the inspector, in a public field that other
 * components can read.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponParticle : MonoBehaviour
    {
        [SerializeField]
        public GameObject AttackEffectPrefab;
    }
}
