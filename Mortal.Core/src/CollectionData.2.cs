/*
 * Base class for asset collections. It keeps a serialized list of ScriptableObjects that
 * subclasses search, and lets subclasses rebuild that list ordered by asset name.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    public abstract class CollectionData<T> : ScriptableObject where T: ScriptableObject
    {
        [SerializeField] [Label("項目")] protected List<T> _list;

        public List<T> List => _list;

        protected void Resort()
        {
            _list = _list.OrderBy(x => x.name).ToList();
        }
    }
}
