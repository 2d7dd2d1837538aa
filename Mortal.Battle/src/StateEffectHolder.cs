/*
 * Maintains a row of status icons under a container. There is one icon per StateEffectType and one
 * per buff key. Two dictionaries map each to its spawned icon, so repeated adds are ignored and
 * removes only destroy icons that exist. Sprites come from the configured items, or from the
 * buff's own icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class StateEffectHolder : MonoBehaviour
    {
        [SerializeField] Transform _container;
        [SerializeField] GameObject _iconPrefab;
        [SerializeField] StateEffectIconItem[] _items;

        /// <summary>
        /// At most one icon per type or per key can exist, and each entry owns the GameObject it
        /// maps to.
        /// </summary>
        Dictionary<StateEffectType, GameObject> _dicExistEffect = new Dictionary<StateEffectType, GameObject>();
        Dictionary<string, GameObject> _dicExistBuff = new Dictionary<string, GameObject>();

        void Awake()
        {

        }

        public void AddEffect(StateEffectType type)
        {
            if (!_dicExistEffect.ContainsKey(type))
            {
                var sprite = GetSprite(type);
                // When no sprite is configured for the type nothing is recorded, so a later
                // AddEffect will try again.
                if (sprite != null)
                {
                    GameObject obj = Instantiate(_iconPrefab, _container, false);
                    var image = obj.GetComponent<Image>();
                    image.sprite = sprite;

                    _dicExistEffect.Add(type, obj);
                }
            }
        }

        public void RemoveEffect(StateEffectType type)
        {
            if (_dicExistEffect.ContainsKey(type))
            {
                var obj = _dicExistEffect[type];
                _dicExistEffect.Remove(type);
                Destroy(obj.gameObject);
            }
        }

        public void AddBuff(string key, Sprite icon)
        {
            if (_dicExistBuff.ContainsKey(key))
                return;

            // A null icon falls back to the sprite configured for StateEffectType.Buff; if there
            // is none, the buff is not shown.
            Sprite sprite = icon != null ? icon : GetSprite(StateEffectType.Buff);
            if (sprite == null)
                return;

            GameObject obj = Instantiate(_iconPrefab, _container, false);
            var image = obj.GetComponent<Image>();
            image.sprite = sprite;
            _dicExistBuff.Add(key, obj);
        }

        public void RemoveBuff(string key)
        {
            if (_dicExistBuff.TryGetValue(key, out var obj))
            {
                _dicExistBuff.Remove(key);
                Destroy(obj.gameObject);
            }
        }

        /// <summary>
        /// Linear scan; if several items share a type, the first one wins.
        /// </summary>
        Sprite GetSprite(StateEffectType type)
        {
            foreach (var item in _items)
            {
                if (item.Type == type)
                    return item.Sprite;
            }
            return null;
        }
    }
}
