/*
 * Supplies level-based damage, critical, status-effect, splash and stiffness stats for a knife
 * from KnifeStatData2. Splash radius and angle are set per prefab within inspector ranges. Whether
 * splash fires, and its damage rate, come from the current level.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Knife2 : MonoBehaviour, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat, IDiffusionEffectStat, IStiffEffectStat
    {
        [SerializeField] KnifeStatData2 _statData;
        private KnifeStat2 CurrentStat => _statData.CurrentData;
        [SerializeField, Range(0, 10)] private float _diffusionRadius = 2; // 擴散半徑
        /// <summary>
        /// KnifeWeapon splashes characters within this many degrees of the left or right flight
        /// axis, so 45 gives a 90° cone.
        /// </summary>
        [SerializeField, Range(0, 90)] private float _diffutionAngle = 45; // 擴散角度

        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;

        public bool IsTriggerDiffusion => CurrentStat.Diffusion;
        public float DiffusionRadius => _diffusionRadius;
        public float DiffusionAngle => _diffutionAngle; // 擴散角度
        public float DiffusionDamageRate => CurrentStat.DiffusionDamage; // 擴散傷害倍率

        public float StiffRate => CurrentStat.StiffRate;
        public int Level => _statData.Level;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Draws the splash radius in the editor while the object is selected.
            Gizmos.DrawWireSphere(transform.position, _diffusionRadius);
        }
    }
}
