/*
 * Passes MartialModifyStat values through the scriptable event system: one asset type created from
 * the Create menu, a serializable UnityEvent subclass for Inspector wiring, and a listener that
 * feeds both to the generic base listener.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/MartialModifyStatEvent")]
    public class MartialModifyStatEvent : GenericGameEvent<MartialModifyStat> { }

    [Serializable]
    public class MartialModifyStatUnityEvent : UnityEvent<MartialModifyStat> { }

    public class MartialModifyStatEventListener : GenericGameEventListener<MartialModifyStat>
    {
        [SerializeField]
        private MartialModifyStatEvent _itemEvent;

        [SerializeField]
        private MartialModifyStatUnityEvent _itemResponse;

        protected override GenericGameEvent<MartialModifyStat> _baseEvent => _itemEvent;

        protected override UnityEvent<MartialModifyStat> _baseResponse => _itemResponse;
    }
}
