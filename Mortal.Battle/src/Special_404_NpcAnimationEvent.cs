/*
 * Relays animation events to subscribers: each public method invokes its matching event. Every
 * event starts with an empty handler, so invoking it with no subscriber still works;
 * Special_404_Npc subscribes in its Awake.
 */
using System;

namespace Mortal.Battle
{
  /// <summary>
  /// Special_404_NpcAnimationEvent：404 專屬動畫事件（出招、後退移動開始與結束）
  /// </summary>
  public class Special_404_NpcAnimationEvent : CharacterAnimationEvent
  {
    // 動畫 Attack1 時間點：通知依目前 NextAction 出招
    public event Action OnAttack1 = () => { };

    // 動畫時間點：進入後退攻擊移動狀態
    public event Action OnMoveStart = () => { };

    // 動畫時間點：結束後退攻擊移動狀態
    public event Action OnMoveEnd = () => { };

    public void CharacterAttack1()
    {
      OnAttack1.Invoke();
    }

    public void CharacterMoveStart()
    {
      OnMoveStart.Invoke();
    }

    public void CharacterMoveEnd()
    {
      OnMoveEnd.Invoke();
    }
  }
}
