/*
 * Generic base for asset collections: subclasses keep their items in the serialized _list and
 * expose inspector sort buttons that call Resort.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    public abstract class CollectionData<T> : ScriptableObject where T : ScriptableObject
    {
        [SerializeField, Label("項目")] protected List<T> _list;
        public List<T> List => _list;


        protected void Resort()
        {
            // Orders the items by Unity asset name and replaces _list with the new list.
            _list = _list.OrderBy(x => x.name).ToList();
        }
    }
}
