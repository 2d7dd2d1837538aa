/*
 * Builds this NPC's state graph once the animator has loaded: Start creates every state, registers
 * the transitions and enters Ready. Death is an any-state transition. From the action state, the
 * Buff, Melee, Shoot and MoveToTarget transitions are registered in that order with the extra true
 * argument. MoveToTarget can jump to Melee or Shoot, or to Dodge when blocked ahead. Every attack
 * state and Dodge return to the action state when finished, and losing the target leads back to
 * SearchTarget. OnAwake builds the transition helpers whose methods Start registers.
 */
using System.Collections;

namespace Mortal.Battle
{
  /// <summary>
  /// Special_404_NpcStateMachine：404 專屬狀態機。
  /// 流程：待命 -> 搜尋目標 -> 刺探目標 -> 增益 / 近戰 / 中距離 / 移動至目標 -> 收招後回刺探目標；目標丟失回搜尋，死亡優先
  /// </summary>
  public class Special_404_NpcStateMachine : CharacterStateMachine
  {
    // 共用的 NPC 狀態轉換檢查（死亡、搜尋目標、距離、閃避）
    private CharacterStateTransition _characterStateTransition;
    private NpcStateTransition _npcStateTransition;

    // 本檔自訂的轉換檢查（決定走哪條攻擊路線）
    private Special_404_NpcStateTransition _stateTransition;
    private NpcCharacter _npcCharacter;
    private Special_404_Npc _npc;

    internal override void OnAwake()
    {
      // _character and _stateMachine come from the base class and are used right below.
      base.OnAwake();

      _npc = GetComponent<Special_404_Npc>();
      _npcCharacter = GetComponent<NpcCharacter>();

      _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
      _npcStateTransition = new NpcStateTransition(_npcCharacter);
      // Supplies the CanBuff, CanMelee and CanShoot checks used in Start; it is given both the
      // NpcCharacter and the Special_404_Npc.
      _stateTransition = new Special_404_NpcStateTransition(_npcCharacter, _npc);
    }

    private IEnumerator Start()
    {
      // States and transitions are built only after LoadAnimator finishes, so the machine has no
      // state until then.
      yield return LoadAnimator();

      // ===== 狀態 =====
      NpcDeathState npcDeathState = new NpcDeathState(_npcCharacter);
      ReadyState readyState = new ReadyState(_character);
      SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
      MoveToTargetState moveToTargetState = new MoveToTargetState(_npcCharacter);
      // A single action state instance is shared: every attack state and Dodge return to this same
      // object.
      Special_404_Npc_ActionState actionState = new Special_404_Npc_ActionState(_npcCharacter, _npc);
      DodgeState dodgeState = new DodgeState(_npcCharacter);
      Special_404_Npc_MeleeState meleeState = new Special_404_Npc_MeleeState(_npcCharacter, _npc);
      Special_404_Npc_ShootState shootState = new Special_404_Npc_ShootState(_npcCharacter, _npc);
      Special_404_Npc_BuffState buffState = new Special_404_Npc_BuffState(_npcCharacter, _npc);

      // ===== 轉換 =====
      // 任何狀態：死亡優先
      _stateMachine.AddAnyTransition(npcDeathState, _characterStateTransition.NoHealth);

      // 待命 -> 搜尋目標（到定位點）
      _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
      // 搜尋目標 -> 刺探目標（有目標）
      _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);
      // 刺探目標 -> 搜尋目標（目標丟失）
      _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);

      // 刺探目標 -> 增益法術
      _stateMachine.AddTransition(actionState, buffState, _stateTransition.CanBuff, true);

      // 刺探目標 -> 近戰
      _stateMachine.AddTransition(actionState, meleeState, _stateTransition.CanMelee, true);

      // 刺探目標 -> 中距離攻擊
      _stateMachine.AddTransition(actionState, shootState, _stateTransition.CanShoot, true);

      // 刺探目標 -> 移動至目標（有目標、尚不能出招）
      _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, true);

      // 移動至目標 -> 搜尋目標（目標丟失）
      _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
      // 移動至目標 -> 近戰
      _stateMachine.AddTransition(moveToTargetState, meleeState, _stateTransition.CanMelee);
      // 移動至目標 -> 中距離攻擊
      _stateMachine.AddTransition(moveToTargetState, shootState, _stateTransition.CanShoot);
      // 移動至目標 -> 閃避（正面有障礙）
      _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, true);

      // 近戰招式收招 -> 刺探目標（動畫播完）
      _stateMachine.AddTransition(meleeState, actionState, _npcStateTransition.FinishAction);
      // 中距離攻擊收招 -> 刺探目標（動畫播完）
      _stateMachine.AddTransition(shootState, actionState, _npcStateTransition.FinishAction);
      // 增益法術收招 -> 刺探目標（動畫播完）
      _stateMachine.AddTransition(buffState, actionState, _npcStateTransition.FinishAction);

      // 閃避 -> 刺探目標（閃避完成）
      _stateMachine.AddTransition(dodgeState, actionState, _npcStateTransition.FinishDodge);

      // ===== 入口 =====
      _stateMachine.SetState(readyState);
    }
  }
}
