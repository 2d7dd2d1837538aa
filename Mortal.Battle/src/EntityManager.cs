/*
 * Process-wide registry of entities, created once when the class loads. Entities add and remove
 * themselves as they are enabled and disabled. AllEntities is a read-only view of the live list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle {
    public class EntityManager
    {
        private static EntityManager _instance = new EntityManager();
        public static EntityManager Instance => _instance;

        private List<Entity> _entities = new List<Entity>();
        public IReadOnlyList<Entity> AllEntities => _entities;

        /// <summary>
        /// 註冊實體
        /// </summary>
        public void Register(Entity entity)
        {
            _entities.Add(entity);
        }

        /// <summary>
        /// 取消登入實體
        /// </summary>
        public void Unregister(Entity entity)
        {
            // List.Remove drops only the first matching entry, and missing entries are ignored.
            _entities.Remove(entity);
        }
    }
}
