/*
 * Animation event relay for the player: each public Character* method raises one matching event,
 * so attack, talk, special attack, shield and block moments reach any number of subscribers.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
  public class PlayerAnimationEvent : CharacterAnimationEvent
  {
    /// <summary>
    /// Every event starts with an empty handler, so the raising methods can invoke it without a
    /// null check even when nobody has subscribed.
    /// </summary>
    public event Action OnAttack1 = () => { };
    public event Action OnAttack2 = () => { };
    public event Action OnAttack3 = () => { };
    public event Action OnTalk = () => { };

    public event Action OnSpecialAttack1 = () => { };

    public event Action OnSpecialAttack2 = () => { };

    public event Action OnShield = () => { };
    public event Action OnBlock = () => { };

    public void CharacterAttack1()
    {
      OnAttack1();
    }

    public void CharacterAttack2()
    {
      OnAttack2();
    }

    public void CharacterAttack3()
    {
      OnAttack3();
    }

    public void CharacterTalk()
    {
      OnTalk();
    }

    public void CharacterSpecialAttack1() {
      OnSpecialAttack1();
    }

    public void CharacterSpecialAttack2() {
      OnSpecialAttack2();
    }

    public void CharacterShield() {
      OnShield();
    }

    public void CharacterBlock() {
      OnBlock();
    }
  }
}
