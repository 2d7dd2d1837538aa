/*
 * Lets RelationshipStat values travel through an event asset created from the Create menu; the
 * listener exposes its chosen asset and Inspector UnityEvent response to the generic base listener
 * through the overridden properties.
 */
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Event/Relationship Event")]
    public class RelationshipStatEvent : GenericGameEvent<RelationshipStat> { }

    [Serializable]
    public class RelationshipStatUnityEvent : UnityEvent<RelationshipStat> { }

    public class RelationshipStatEventListener : GenericGameEventListener<RelationshipStat>
    {
        [SerializeField]
        private RelationshipStatEvent _event;

        [SerializeField]
        private RelationshipStatUnityEvent _response;

        protected override GenericGameEvent<RelationshipStat> _baseEvent => _event;

        protected override UnityEvent<RelationshipStat> _baseResponse => _response;
    }
}
