/*
 * Melee NPC attacker that can drop a trap on death. Awake caches the Character and NpcCharacter
 * and subscribes to the end, attack and die animation events. OnEnable rebuilds the weapon and
 * trap list from reference data and links the weapon back to this component. Attack picks the
 * animation trigger from the attack level; the attack event then swings the weapon toward the
 * target and plays effects by hit count, and the end event resets the counts.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using NaughtyAttributes;

using Mortal.Core;

namespace Mortal.Battle
{
  public class WarriorNpc : MonoBehaviour, IAttackCharacter, IMeleeCharacter
  {
    [Header("Warrior Setting")]

    [SerializeField]
    private float _assaultTime = 2f;

    [SerializeField, Tooltip("衝鋒方向")]
    private Vector3 _assaultDirection = Vector3.zero;

    [SerializeField]
    private int _attackLevel = 1;

    [SerializeField, Tooltip("攻擊範圍角度")]
    private float _attackRangeAngle = 15f;

    [SerializeField, Tooltip("攻擊半徑")]
    private float _attackRadius = 1f;

    [SerializeField, Tooltip("放置機率"), Range(0f, 1f)]
    private float _castRate = 0.5f;

    [SerializeField]
    [Label("武器參考資料")]
    private WeaponReferenceData _weaponReferenceData;
    [SerializeField]
    [Label("武器生成點")]
    private Transform _weaponTransform;
    [SerializeField]
    [Label("武器")]
    private MeleeWeapon _weapon;
    [SerializeField]
    [Label("揮動特效生成")]
    private Transform _attackEffectPoint;
    [SerializeField]
    [Label("揮動特效")]
    private ParticleSystem _slashEffect;

    [Header("陷阱")]
    [SerializeField]
    [Label("陷阱參考資料")]
    private WeaponReferenceData _trapReferenceData;
    [SerializeField]
    private GameObject[] _trapPrefabs;

    [Header("特效")]
    [SerializeField]
    private ParticleSystem _smokeEffect;
    [SerializeField]
    private CharacterAnimationEvent _characterAnimationEvent;

    /// <summary>
    /// Counts OnAttack events within one animation and is reset to zero when OnEnd fires.
    /// </summary>
    private int _attackCount = 0;

    /// <summary>
    /// Only written through SetInitialAssaultTime.
    /// </summary>
    public float CurrentAssaultTime { get; private set; }

    public float AttackRadius
    {
      get { return _attackRadius; }
    }

    public float AttackRangeAngle
    {
      get { return _attackRangeAngle; }
    }

    public float AssaultTime
    {
      get { return _assaultTime; }
    }

    public Vector3 AssaultDirection
    {
      get { return _assaultDirection; }
    }

    private Character _character;
    private NpcCharacter _npcCharacter;

    void Awake()
    {
      _character = GetComponent<Character>();
      _npcCharacter = GetComponent<NpcCharacter>();

      _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
      _characterAnimationEvent.OnAttack += CharacterAttackHandler;
      _characterAnimationEvent.OnDie += CharacterDieHandler;
    }

    void OnEnable()
    {
      if (_weaponReferenceData != null)
      {
        WeaponReferenceItem item = _weaponReferenceData.GetItem();
        SetupWeapon(item);
      }

      if (_trapReferenceData != null)
      {
        WeaponReferenceItem item = _trapReferenceData.GetItem();
        SetupTrap(item);
      }

      // This must come after SetupWeapon, which replaces _weapon with the newly spawned one.
      _weapon.MeleeCharacter = this;
      _weapon.Character = _character;
    }

    public void SetupWeapon(WeaponReferenceItem item)
    {
      // Existing weapon and slash children are destroyed first, so each enable replaces them
      // rather than adding another set.
      foreach(Transform transform in _weaponTransform.transform)
      {
        Destroy(transform.gameObject);
      }

      foreach(Transform transform in _attackEffectPoint.transform)
      {
        Destroy(transform.gameObject);
      }

      // 在武器生成點下產生揮動的武器
      // 在揮動特效生成點下產生揮動特效
      GameObject weapon = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
      _weapon = weapon.GetComponent<MeleeWeapon>();

      GameObject slash = Instantiate(item.FireVFX, _attackEffectPoint, false);
      _slashEffect = slash.GetComponent<ParticleSystem>();
    }

    public void SetupTrap(WeaponReferenceItem item)
    {
      List<GameObject> prefabs = new List<GameObject>();
      prefabs.Add(item.WeaponLauncherPrefab);

      // The trap list is replaced by a single prefab taken from the reference item.
      _trapPrefabs = prefabs.ToArray();
    }

    private void CharacterDieHandler()
    {
      if (CanCastTrap())
      {
        // Integer Random.Range excludes its upper bound, so the index stays within the array.
        int index = UnityEngine.Random.Range(0, _trapPrefabs.Length);
        Instantiate(_trapPrefabs[index], transform.position, Quaternion.identity);
      }
    }

    private void CharacterAnimationEndHandler()
    {
      _attackCount = 0;
      _weapon.ResetAttackCount();
    }

    private void CharacterAttackHandler()
    {
      _attackCount++;

      // Across three OnAttack events in one animation the count runs 1, 2, 3: the slash plays on
      // the first, and the smoke plays on the third and any later one.
      if ((_attackCount == 1) && (_slashEffect != null))
      {
        _slashEffect.Play();
      }

      if ((_attackCount >= 3) && (_smokeEffect != null))
      {
        _smokeEffect.Play();
      }

      // Effects still play without a target; only the weapon swing is skipped.
      if (_npcCharacter.CurrentTarget == null) return;

      // The direction between the target and this NPC, computed ignoring the up axis, is passed to
      // the weapon.
      Vector3 attackDirection = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
      _weapon.Attack(attackDirection);
    }

    public void SetInitialAssaultTime(float time)
    {
      CurrentAssaultTime = time;
    }

    void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(transform.position, _attackRadius);
    }

    private bool CanCastTrap()
    {
      if (_trapPrefabs.Length == 0) return false;
      // The float Range includes 1, so with the default 0.5 roughly half of deaths drop a trap,
      // and a rate of 1 always does.
      return UnityEngine.Random.Range(0f, 1f) <= _castRate;
    }

    public void Attack()
    {
      // Levels 1 to 3 choose the matching attack trigger; any other value triggers nothing.
      switch (_attackLevel)
      {
        case 1:
          _character.Animation.TriggerAttack1();
          break;

        case 2:
          _character.Animation.TriggerAttack2();
          break;

        case 3:
          _character.Animation.TriggerAttack3();
          break;
      }
    }
  }
}
