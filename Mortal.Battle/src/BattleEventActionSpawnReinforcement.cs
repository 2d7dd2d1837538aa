/*
 * Instant action: Execute forwards the team, preset lists and count to
 * NpcManager.SpawnReinforcement. The base ExecuteRoutine calls it and finishes at once, so the
 * next action does not wait for spawning.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    // 召喚增援動作
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/動作/召喚增援", fileName = "SpawnReinforcement")]
    public class BattleEventActionSpawnReinforcement : BattleEventActionData
    {
        [SerializeField, Label("增援陣營")] private EntityType _team = EntityType.Friend;
        [SerializeField, Label("增援數量(含特殊NPC)")] private int _count = 1;
        [SerializeField, Label("增援角色設定(隨機挑選)")] private NpcSpawnPreset[] _presets;

        [SerializeField, Label("特殊NPC(優先入場，整場戰役只出1隻)"),
         Tooltip("依清單順序優先產生，有設定出場條件的需符合條件；會占用增援數量，數量不足時清單後面的不會出場。同一個 Prefab 整場戰役只會出一次（跨事件共用紀錄），已出過的會略過，名額改由一般增援角色補上")]
        private NpcSpawnPreset[] _specialPresets;

        public override void Execute()
        {
            NpcManager.Instance.SpawnReinforcement(_team, _presets, _count, _specialPresets);
        }
    }
}
