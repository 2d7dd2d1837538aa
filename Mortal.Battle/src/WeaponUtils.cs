/*
 * Holds shared combat rules used by the area zones and characters. These cover knockback
 * direction, which entity types a weapon target may hit, damage with crit and defence, and rolling
 * and applying weapon status effects onto a Character's StateEffect.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public static class WeaponUtils
    {
        public static Vector3 GetKnockbackDirection(KnockbackDirection mode, Vector3 flightDirection, Vector3 sourcePosition, Vector3 targetPosition)
        {
            Vector3 forward = flightDirection;
            forward.y = 0f; // 與目前專案一致，鎖定在橫向平面
            // A flight direction that is nearly vertical or zero falls back to world right.
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.right;

            Vector3 toTarget = targetPosition - sourcePosition;
            toTarget.y = 0f; // 與目前專案一致，鎖定在橫向平面

            switch (mode)
            {
                case KnockbackDirection.Radial:
                    // Pushes from source toward target, falling back to forward when the two share
                    // a horizontal position.
                    return toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : forward;
                case KnockbackDirection.Side:
                    // For forward (1,0,0) the side axis is (0,0,-1); the sign flips it toward the
                    // target's side, and a tie goes positive.
                    Vector3 side = Vector3.Cross(Vector3.up, forward);
                    float sign = Vector3.Dot(toTarget, side) >= 0f ? 1f : -1f;
                    return side * sign;
            }

            // Any other mode pushes along the flattened flight direction.
            return forward;
        }

        public static bool CanAttackEntity(WeaponTarget weaponTarget, EntityType entityType)
        {
            // 中立角色受任何武器效果影響
            if (entityType == EntityType.Neutral)
                return true;

            // 全體攻擊，或是角色為自己，可以被攻擊
            if (weaponTarget == WeaponTarget.All || entityType == EntityType.Self)
                return true;
            // 敵人武器，且角色為敵人，可以被攻擊
            if (weaponTarget == WeaponTarget.Enemy && entityType == EntityType.Enemy)
                return true;
            // 友方武器，且角色為友方，可以被攻擊
            if (weaponTarget == WeaponTarget.Friend && entityType == EntityType.Friend)
                return true;

            return false;
        }

        /// <summary>
        /// 透過計算取得實際傷害
        /// </summary>
        /// <param name="damage">原始傷害</param>
        /// <param name="criticalHitRate">暴擊率</param>
        /// <param name="defenceRate">防禦力</param>
        public static WeaponDamageResult GetDamage(int damage, float criticalHitRate, float defenceRate = 0f)
        {
            // Example: damage 10 and defence 0.2 give 8 without a crit. A crit raises it to 15
            // first, which gives 12.
            float criticalHitMultiplier = 1.5f;

            // bool 有幾%的機率讓攻擊變成1.5倍傷害
            bool isCriticalHit = Random.value <= criticalHitRate;
            if (isCriticalHit)
            {
                damage = Mathf.RoundToInt(damage * criticalHitMultiplier);
            }

            // Defence is a fraction of the post-crit damage and is rounded before being
            // subtracted.
            var defenceValue = Mathf.RoundToInt(damage * defenceRate);
            damage -= defenceValue;

            // Clamped at 0, so a defence above 1 yields 0 rather than negative damage.
            return new WeaponDamageResult
            {
                Damage = Mathf.Max(0, damage),
                IsCriticalHit = isCriticalHit,
            };
        }

        public static void HandleCharacterEffectState(WeaponEffectStatData[] effectData, Character character, float weaponEffectRate)
        {
            foreach (var statData in effectData)
            {
                var currentStat = statData.CurrentStat;
                float r = currentStat.TriggerRate;
                // Each effect rolls independently against its own trigger rate, so several can
                // land in one call.
                bool success = Random.value < r;

                if (success)
                {
                    AddEffectValue(character, weaponEffectRate, statData);
                }
            }
        }

        public static void AddEffectValue(Character character, float weaponEffectRate, WeaponEffectStatData statData)
        {
            // 狀態為Ignore的角色無法受到異常狀態
            if (character.Ignore)
                return;

            // Types without a case below are ignored.
            var type = statData.Type;
            var currentStat = statData.CurrentStat;

            switch (type)
            {
                case WeaponEffectType.Poison:
                    AddPoisonEffect(character, currentStat);
                    break;
                case WeaponEffectType.Paralysis:
                    AddParalysisEffect(character, currentStat);
                    break;
                case WeaponEffectType.Chaos:
                    AddChaosEffect(character, currentStat);
                    break;
                case WeaponEffectType.Weak:
                    AddWeakEffect(character, currentStat);
                    break;
            }
        }

        static void AddPoisonEffect(Character character, WeaponEffectStat stat)
        {
            // Each helper relies on CurrentStat being the subclass that matches the effect type.
            var typeStat = stat as WeaponPoisonEffectStat;
            character.StateEffect.AddPoisonValue(typeStat.Value, typeStat.DamageRate, typeStat.DamageRateMultiplier, typeStat.DieRate);
        }

        static void AddParalysisEffect(Character character, WeaponEffectStat stat)
        {
            var typeStat = stat as WeaponParalysisEffectStat;
            character.StateEffect.AddParalysisValue(typeStat.Value, typeStat.SlowRate, typeStat.StiffRate);
        }

        static void AddChaosEffect(Character character, WeaponEffectStat stat)
        {
            var typeStat = stat as WeaponChaosEffectStat;
            character.StateEffect.AddChaosValue(typeStat.Value);
        }

        static void AddWeakEffect(Character character, WeaponEffectStat stat)
        {
            var typeStat = stat as WeaponWeakEffectStat;
            character.StateEffect.AddWeakValue(typeStat.Value, typeStat.AttackRate, typeStat.DefenceRate, typeStat.SpeedRate, typeStat.Duration);
        }
    }
}
