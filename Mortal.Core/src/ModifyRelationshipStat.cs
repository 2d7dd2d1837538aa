/*
 * Names a relationship type, defaulting to 掌門人, together with Min and Max values that are only
 * stored and exposed here.
 */
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class ModifyRelationshipStat
    {
        [SerializeField]
        private RelationshipStatType _type = RelationshipStatType.掌門人;

        public RelationshipStatType Type => _type;

        [SerializeField]
        private int _min;

        public int Min => _min;

        [SerializeField]
        private int _max;

        public int Max => _max;
    }
}
