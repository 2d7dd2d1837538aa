/*
 * Gives a battle object a faction, current and original, and registers it with EntityManager while
 * enabled. Other objects query it for attack targets or for whether a given entity may be
 * attacked. ChangeToNeutral and ResetType switch the current faction and restore it from
 * _originType.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Mortal.Battle {
    public class Entity : MonoBehaviour
    {
        [SerializeField] private EntityType _originType;
        
        public Entity TargetedEntity { get; set; }
        public EntityType CurrentType { get; private set; }
        public bool CanTargeted { get; set; }

        private void Awake()
        {
            CurrentType = _originType;
            // Starts false here, and nothing in this class sets it.
            CanTargeted = false;
        }
        private void OnEnable()
        {
            // Registration follows enable and disable, so disabled entities drop out of every
            // target search.
            EntityManager.Instance.Register(this);
        }
        private void OnDisable()
        {
            EntityManager.Instance.Unregister(this);
        }

        public void ChangeToNeutral()
        {
            CurrentType = EntityType.Neutral;
        }
        public void ResetType()
        {
            CurrentType = _originType;
        }

        /// <summary>
        /// 找出可以攻擊的目標
        /// </summary>
        public bool TryFindAttackTargets(out IEnumerable<Entity> result)
        {
            // The Where queries below are deferred over this live list, so the result reflects the
            // list when it is enumerated, not when this method returns.
            IReadOnlyList<Entity> entities = EntityManager.Instance.AllEntities;

            switch (CurrentType)
            {
                case EntityType.Friend:
                    result = entities.Where(x => x != this && x.CurrentType == EntityType.Enemy);
                    break;

                case EntityType.Enemy:
                    result = entities.Where(x => x != this && x.CurrentType == EntityType.Friend);
                    // Enemies target Player entities only when no Friend entity exists.
                    if (!result.Any())
                    {
                        result = entities.Where(x => x != this && x.CurrentType == EntityType.Player);
                    }
                    break;

                case EntityType.Player:
                    result = entities.Where(x => x != this && x.CurrentType == EntityType.Enemy);
                    break;
                default:
                    // Neutral and any other type target every other entity, whatever its faction.
                    result = entities.Where(x => x != this);
                    break;
            }

            return result?.Any() ?? false;
        }

        /// <summary>
        /// 檢查是否可以攻擊目標
        /// </summary>
        public bool CheckAttackableEntity(Entity target)
        {
            switch (CurrentType)
            {
                case EntityType.Friend :
                    return target.CurrentType == EntityType.Enemy || target.CurrentType == EntityType.Neutral;

                case EntityType.Enemy :
                    return target.CurrentType != EntityType.Enemy;
                
                case EntityType.Player :
                    return target.CurrentType != EntityType.Friend;

                case EntityType.Neutral :
                    return true;

                default :
                    return false;
            }
        }
    }
}
