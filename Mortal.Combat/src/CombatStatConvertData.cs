/*
 * Asset that turns character stats into combat numbers: attack damage, hidden weapon damage,
 * ultimate damage, block defence and hidden weapon crit. Each field is a rate conversion asset set
 * in the inspector, and every method sums per-stat GetResult values, rounding each term to an int
 * before adding it. Ultimate damage then scales that sum by a multiplier and rounds once more.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/決鬥數值計算轉換")]
    public class CombatStatConvertData : ScriptableObject
    {
        /// <summary>
        /// Every field must be assigned in the inspector, since the methods call GetResult on them
        /// with no null check and an unset field causes a null reference error.
        /// </summary>
        [Header("捅人基礎傷害")]
        [SerializeField, Label("內力")]
        private GameStatRateConvertData _attackStaminaDamage = null;
        [SerializeField, Label("刀劍")]
        private GameStatRateConvertData _attackSwordDamage = null;
        [SerializeField, Label("拳掌")]
        private GameStatRateConvertData _attackFistDamage = null;

        [Header("暗器基礎傷害")]
        [SerializeField, Label("內力")]
        private GameStatRateConvertData _weaponStaminaDamage = null;

        [Header("絕招基礎傷害")]
        [SerializeField, Label("內力")]
        private GameStatRateConvertData _ultimateStaminaDamage = null;
        [SerializeField, Label("體力")]
        private GameStatRateConvertData _ultimateStrengthDamage = null;
        [SerializeField, Label("輕功")]
        private GameStatRateConvertData _ultimateDexDamage = null;
        [SerializeField, Label("刀劍")]
        private GameStatRateConvertData _ultimateSwordDamage = null;
        [SerializeField, Label("拳掌")]
        private GameStatRateConvertData _ultimateFistDamage = null;
        [SerializeField, Label("暗器")]
        private GameStatRateConvertData _ultimateProjectileDamage = null;

        [Header("備揍基礎防禦")]
        [SerializeField, Label("體力")]
        private GameStatRateConvertData _blockStr = null;
        [SerializeField, Label("拳掌")]
        private GameStatRateConvertData _blockFist = null;

        [Header("暗器基本爆擊")]
        [SerializeField, Label("暗器")]
        private GameStatRateConvertData _weaponDiceProjectile = null;

        /// <summary>
        /// Each of the three terms is rounded on its own, so two terms of 1.4 add to 2, not the 3
        /// that rounding their 2.8 total would give.
        /// </summary>
        public int GetAttackDamage(int stamina, int sword, int fist)
        {
            int resutl = 0;
            resutl += Mathf.RoundToInt(_attackStaminaDamage.GetResult(stamina));
            resutl += Mathf.RoundToInt(_attackFistDamage.GetResult(fist));
            resutl += Mathf.RoundToInt(_attackSwordDamage.GetResult(sword));
            return resutl;
        }

        /// <summary>
        /// Uses the field under the 暗器基礎傷害 header, with the projectile stat as its only input.
        /// </summary>
        public int GetWeaponDamage(int projectile)
        {
            int resutl = 0;
            resutl += Mathf.RoundToInt(_weaponStaminaDamage.GetResult(projectile));
            return resutl;
        }

        /// <summary>
        /// Rounds the six terms one by one, then scales their sum by S and rounds again, e.g. terms
        /// summing to 45 with S of 1.5 give 67.5, which Mathf.RoundToInt turns into 68.
        /// </summary>
        public int GetUltimateDamage(int stamina, int str, int dex, int sword, int fist, int projectile, float S)
        {
            int resutl = 0;
            resutl += Mathf.RoundToInt(_ultimateStaminaDamage.GetResult(stamina));
            resutl += Mathf.RoundToInt(_ultimateStrengthDamage.GetResult(str));
            resutl += Mathf.RoundToInt(_ultimateDexDamage.GetResult(dex));
            resutl += Mathf.RoundToInt(_ultimateSwordDamage.GetResult(sword));
            resutl += Mathf.RoundToInt(_ultimateFistDamage.GetResult(fist));
            resutl += Mathf.RoundToInt(_ultimateProjectileDamage.GetResult(projectile));
            resutl = Mathf.RoundToInt(resutl * S);
            return resutl;
        }

        /// <summary>
        /// Defence comes from the 體力 and 拳掌 conversions only.
        /// </summary>
        public int GetBlockDefence(int str, int fist)
        {
            int resutl = 0;
            resutl += Mathf.RoundToInt(_blockStr.GetResult(str));
            resutl += Mathf.RoundToInt(_blockFist.GetResult(fist));
            return resutl;
        }

        /// <summary>
        /// Returns the single rounded conversion of the projectile stat.
        /// </summary>
        public int GetWeaponDice(int projectile)
        {
            int resutl = 0;
            resutl += Mathf.RoundToInt(_weaponDiceProjectile.GetResult(projectile));
            return resutl;
        }
    }
}
