/*
 * Hands out weapon objects from per-prefab pools, creating a pool the first time a prefab is
 * requested. Pools are instantiated from a single pool prefab and cached in a dictionary. Each
 * returned weapon is placed at the requested position with no rotation.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponManager : MonoBehaviour
    {
        public static WeaponManager Instance { get; private set; }

        private Dictionary<string, BattleWeaponPool> _dicWeaponPools = new Dictionary<string, BattleWeaponPool>();

        [SerializeField]
        [Label("武器物件池 Prefab")]
        private GameObject _weaponPoolPrefab;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        public GameObject CreateWeapon(GameObject prefab, Vector3 position)
        {
            if (prefab != null)
            {
                // Pools are keyed by prefab name, so prefabs with the same name share one pool.
                string key = prefab.name;
                BattleWeaponPool pool = null;
                if (_dicWeaponPools.ContainsKey(key))
                {
                    pool = _dicWeaponPools[key];
                }
                else
                {
                    // The new pool object is placed at the origin, named after the prefab with "
                    // Pool" appended, and given the prefab to build weapons from.
                    GameObject go = GameObject.Instantiate(_weaponPoolPrefab, Vector3.zero, Quaternion.identity);
                    go.name = key + " Pool";
                    pool = go.GetComponent<BattleWeaponPool>();
                    pool.SetPrefab(prefab);

                    _dicWeaponPools.Add(key, pool);
                }

                Weapon weapon = pool.Get();
                weapon.gameObject.transform.position = position;
                weapon.gameObject.transform.rotation = Quaternion.identity;

                // The weapon is linked back to its pool only when it does not already hold one.
                if (weapon.Pool == null)
                {
                    weapon.Pool = pool;
                }

                return weapon.gameObject;
            }

            // A null prefab yields null without touching any pool.
            return null;
        }
    }
}
