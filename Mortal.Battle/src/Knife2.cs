/*
 * Exposes the current knife stats plus diffusion and stiff values. The diffusion trigger and
 * damage rate come from level data, while the diffusion radius and angle are inspector fields
 * clamped by Range.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class Knife2 : MonoBehaviour, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat, IDiffusionEffectStat, IStiffEffectStat    
    {
        [SerializeField] private KnifeStatData2 _statData;
        [SerializeField][Range(0f, 10f)] private float _diffusionRadius = 2f;
        [SerializeField][Range(0f, 90f)] private float _diffutionAngle = 45f;
        private KnifeStat2 CurrentStat => _statData.CurrentData;
        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;
        public bool IsTriggerDiffusion => CurrentStat.Diffusion;
        public float DiffusionRadius => _diffusionRadius;
        public float DiffusionAngle => _diffutionAngle;
        public float DiffusionDamageRate => CurrentStat.DiffusionDamage;
        public float StiffRate => CurrentStat.StiffRate;
        public int Level => _statData.Level;

        /// <summary>
        /// Shows the diffusion radius as a red wire sphere in the editor when the object is
        /// selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _diffusionRadius);
        }
    }
}
