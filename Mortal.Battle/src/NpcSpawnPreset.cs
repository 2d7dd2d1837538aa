/*
 * Serializable inspector data that pairs an NPC prefab with an optional condition and an optional
 * battle dialog. Each flag only controls whether its field is shown, through NaughtyAttributes
 * ShowIf, and AllowNesting lets that work inside nested serialized classes.
 */
using Mortal.Core;
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class NpcSpawnPreset
    {
        public GameObject Prefab;

        [SerializeField]
        public bool UseCondition;

        [SerializeField]
        [ShowIf("UseCondition")]
        [AllowNesting]
        public ConditionResultData Condition;

        [SerializeField]
        public bool UseDialog;

        [SerializeField]
        [ShowIf("UseDialog")]
        [AllowNesting]
        public BattleNpcDialogData DialogData;
    }
}
