/*
 * Base class for per-type object pools. Each subclass registers itself as the static Instance on
 * Awake. Get hands out an inactive instance of the prefab and creates one on demand when the queue
 * is empty. All created instances are parented under one container object, made on first use and
 * named after the pool's own object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace Mortal.Core
{
    public abstract class GenericObjectPool<T> : MonoBehaviour where T : Component
    {
        [SerializeField] private GameObject _prefab;

        private GameObject _container;
        private Queue<T> _object = new Queue<T>();

        /// <summary>
        /// Statics are per closed generic type, so each T has its own Instance; the last pool of
        /// that type to wake replaces it.
        /// </summary>
        public static GenericObjectPool<T> Instance { get; protected set; }

        private void Awake()
        {
            Instance = this;
            OnAwake();
        }

        /// <summary>
        /// Subclasses hook in here instead of overriding Awake, so Instance is already set when
        /// their code runs.
        /// </summary>
        protected virtual void OnAwake() { }

        public void SetPrefab(GameObject prefab) => _prefab = prefab;

        public T Get()
        {
            if (_object.Count == 0)
            {
                AddObjects(1);
            }
            // Dequeued objects come back inactive; the caller has to activate them.
            return _object.Dequeue();
        }

        public void AddObjects(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var gameObject = Instantiate(_prefab);
                gameObject.gameObject.SetActive(false);

                if (_container == null)
                {
                    // base.gameObject is the pool's own object; the local variable shadows the
                    // inherited name, so base is needed.
                    string name = base.gameObject.name + " Container";
                    _container = new GameObject(name);
                }

                gameObject.transform.SetParent(_container.transform);
                // GetComponent returns null when the prefab lacks T, and that null is queued like
                // any other entry.
                var component = gameObject.GetComponent<T>();
                _object.Enqueue(component);
            }
        }
    }
}
