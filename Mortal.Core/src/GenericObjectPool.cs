/*
 * Keeps a queue of inactive prefab instances of one component type under a container object. Get
 * dequeues an instance and creates one on demand when the queue is empty. ReturnToPool deactivates
 * an instance and queues it again. Instance is static per closed generic type, so each pool
 * subclass has its own, set to whichever pool of that type awoke last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    public abstract class GenericObjectPool<T> : MonoBehaviour where T : Component
    {
        public static GenericObjectPool<T> Instance { get; protected set; }
       
        [SerializeField]
        private GameObject _prefab;
    
        [SerializeField]
        private GameObject _container;
        
        private Queue<T> _object = new Queue<T>();
        
        private void Awake()
        {
            // Awake is private, so subclasses put their setup in OnAwake, which runs after
            // Instance is set.
            Instance = this;

            OnAwake();
        }
        
        protected virtual void OnAwake()
        {

        }
    
        public void SetPrefab(GameObject prefab)
        {
            _prefab = prefab;
        }
    
        
        /// <summary>
        /// The returned object is still inactive. The caller must activate it.
        /// </summary>
        public T Get()
        {
            if (_object.Count == 0)
            {
                AddObjects(1);
            }

            return _object.Dequeue();
        }
        
        public void AddObjects(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // The container is created lazily on first use and named after the pool's
                // GameObject.
                if (_container == null)
                {
                    string str = this.gameObject.name + " Container";
                    _container = new GameObject(str);
                }

                var obj = Instantiate(_prefab, _container.transform);
                obj.gameObject.SetActive(false);

                // T is looked up on the prefab root, so the prefab must carry T there.
                T t = obj.GetComponent<T>();
                _object.Enqueue(t);
            }
        }

        /// <summary>
        /// The object is not reparented to the container. It stays wherever the caller left it.
        /// </summary>
        public void ReturnToPool(T obj)
        {
            obj.gameObject.SetActive(false);
            _object.Enqueue(obj);
        }
    }
}
