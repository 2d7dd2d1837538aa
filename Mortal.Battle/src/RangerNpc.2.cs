/*
 * Ranged NPC attacker: on Awake it caches its Character and NpcCharacter, subscribes to the
 * animation event's OnAttack, and builds its launcher and muzzle effect from the weapon reference
 * data. Attack only starts the Attack1 animation; the shot itself is fired later, when OnAttack is
 * raised.
 */
using System;

using NaughtyAttributes;

using UnityEngine;

using Mortal.Core;

namespace Mortal.Battle
{
  public class RangerNpc : MonoBehaviour, IAttackCharacter
  {
    [SerializeField]
    [Label("攻擊特效產生點")]
    private Transform _attackEffectPoint;
    [SerializeField]
    [Label("發射器產生點")]
    private Transform _launcherPoint;
    [SerializeField]
    [Label("開發項目參考")]
    private WeaponReferenceData _weaponReferenceData;

    [SerializeField]
    [Tooltip("開始進行閃避動作的血量百分比")]
    [Range(0f, 1f)]
    private float _dodgeHealthPct = 0.25f;

    [SerializeField]
    private ParticleSystem _attackEffect;
    [SerializeField]
    private WeaponLauncher _weaponLauncher;
    [SerializeField]
    private CharacterAnimationEvent _characterAnimationEvent;
    [SerializeField]
    private SoundData _attackSound;

    // Controller 的部分

    private Character _character;
    private NpcCharacter _npcCharacter;

    void Awake()
    {
      Init();
    }

    private void CharacterAttackHandler()
    {
      // Without a target entity there is nothing to aim at, so no effect, sound or shot is
      // produced.
      if (_npcCharacter.CurrentTargetEntity == null) return;

      _attackEffect.Play();
      SoundManager.Instance.PlaySound(_attackSound.Key);
      // The projectile aims at the target's current position and is scaled by the character's
      // attack multiplier rate.
      _weaponLauncher.Launch(_npcCharacter.CurrentTarget.position, _character.AttackMultiplier.Rate);
    }

    protected bool ShouldeDodge()
    {
      // The comparison is strictly below the threshold: with the default 0.25, 20% health dodges
      // while exactly 25% does not.
      return _character.Health.CurrentHealthPct < _dodgeHealthPct;
    }

    void Init()
    {
      _character = GetComponent<Character>();
      _npcCharacter = GetComponent<NpcCharacter>();
      _characterAnimationEvent.OnAttack += CharacterAttackHandler;

      if (_weaponReferenceData != null)
      {
        WeaponReferenceItem item = _weaponReferenceData.GetItem();
        Setup(item);
      }
    }

    public void Setup(WeaponReferenceItem item)
    {
      // Old launcher and effect children are cleared first, so calling Setup again swaps the
      // weapon instead of stacking copies.
      foreach (Transform transform in _launcherPoint.transform)
      {
        Destroy(transform.gameObject);
      }

      foreach (Transform transform in _attackEffectPoint.transform)
      {
        Destroy(transform.gameObject);
      }

      // 發射器的生成點下生成可發射的武器
      // 在攻擊的特效生成點下生成發射時的特效
      GameObject launcher = Instantiate(item.WeaponLauncherPrefab, _launcherPoint.transform, false);
      _weaponLauncher = launcher.GetComponent<WeaponLauncher>();

      GameObject attack = Instantiate(item.FireVFX, _attackEffectPoint, false);
      _attackEffect = attack.GetComponent<ParticleSystem>();
    }

    public void Attack()
    {
      _character.Animation.TriggerAttack1();
    }
  }
}
