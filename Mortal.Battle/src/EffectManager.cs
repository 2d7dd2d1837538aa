/*
 * Reuses particle effects through pools, one pool per prefab name. CreateVFX looks up the pool for
 * a name and builds it from the pool prefab the first time that name appears. It then takes an
 * instance from the pool and places it. PlayVFX builds on CreateVFX: it activates and plays the
 * effect, mirrored horizontally according to a direction. The first instance to wake becomes the
 * static Instance, and the potions and money use that to reach it.
 */
using System.Collections.Generic;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class EffectManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject _bloodEffect;

        [SerializeField]
        private GameObject _bloodSprayEffect;

        [SerializeField]
        [Label("粒子特效物件池 Prefab")]
        private GameObject _particleSystemPoolPrefab;

        public static EffectManager Instance { get; private set; }

        public GameObject BloodEffect { get { return _bloodEffect; } }
        public GameObject BloodSprayEffect { get { return _bloodSprayEffect; } }

        private Dictionary<string, CallbackParticleSystemPool> _dicParticleSystemPools = new Dictionary<string, CallbackParticleSystemPool>();

        private void Awake()
        {
            // Only the first EffectManager to wake becomes Instance; later ones do not replace it.
            if(Instance == null)
            {
                Instance = this;
            }
        }

        /// <summary>
        /// 使用物件池創造出 GameObject
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public GameObject CreateVFX(GameObject prefab, Vector3 position) {
            if (prefab != null)
            {
                // Pools are keyed by prefab name, so two different prefabs with the same name
                // share the pool built for the first one.
                string key = prefab.name;
                CallbackParticleSystemPool pool = null;
                if (_dicParticleSystemPools.ContainsKey(key))
                {
                    pool = _dicParticleSystemPools[key];
                }
                else
                {
                    GameObject obj = Instantiate(_particleSystemPoolPrefab, Vector3.zero, Quaternion.identity);
                    obj.name = key + " Pool";
                    pool = obj.GetComponent<CallbackParticleSystemPool>();
                    // The new pool is told which prefab to create and is then stored, so later
                    // calls with this name reuse it.
                    pool.SetPrefab(prefab);
                    _dicParticleSystemPools.Add(key, pool);
                }

                CallbackParticleSystem cps = pool.Get();
                cps.gameObject.transform.position = position;
                // Every instance, reused or new, gets the requested position and the identity
                // rotation.
                cps.gameObject.transform.rotation = Quaternion.identity;

                // The back-reference is set only when it is empty, so an instance keeps the pool
                // that first produced it.
                if (cps.Pool == null)
                    cps.Pool = pool;

                return cps.gameObject;
            }

            return null;
        }

        /// <summary>
        /// 播放 特效
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="position"></param>
        /// <param name="dir"></param>
        public void PlayVFX(GameObject prefab, Vector3 position, Vector3 dir)
        {
            GameObject newVFX = CreateVFX(prefab, position);
            newVFX.SetActive(true);
            ParticleSystem particleSystem = newVFX.GetComponent<ParticleSystem>();
            // Only the sign of dir.x counts: a positive value sets the x scale to -1 and zero or
            // negative sets it to 1, so dir (0.3, 0, 0) mirrors the effect.
            float direction = dir.x > 0 ? -1 : 1;
            particleSystem.transform.localScale = new Vector3(1 * direction, particleSystem.transform.localScale.y, particleSystem.transform.localScale.z);
            particleSystem.Play();
        }
    }
}
