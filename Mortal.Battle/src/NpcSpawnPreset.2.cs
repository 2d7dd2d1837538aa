/*
 * Serializable spawn entry that pairs an NPC prefab with an optional condition and an optional
 * battle dialog, each shown in the inspector only when its Use flag is ticked.
 */
using NaughtyAttributes;

using UnityEngine;

using Mortal.Core;

namespace Mortal.Battle
{
  [System.Serializable]
  public class NpcSpawnPreset
  {
    public GameObject Prefab;

    [SerializeField]
    public bool UseCondition;

    [SerializeField, ShowIf("UseCondition"), AllowNesting]
    public ConditionResultData Condition;

    [SerializeField]
    public bool UseDialog;

    [SerializeField, ShowIf("UseDialog"), AllowNesting]
    public BattleNpcDialogData DialogData;
  }
}
