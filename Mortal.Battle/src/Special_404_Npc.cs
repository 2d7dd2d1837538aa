/*
 * Drives one NPC's three attacks. SelectNextAction stores Melee, Shoot or Buff by weight into
 * NextAction, and Attack1, Shoot and Buff only trigger animations. The OnAttack1 animation event
 * then applies whichever action NextAction holds at that moment. Melee swings _weapon toward the
 * current target, Shoot hits a box in front of the NPC through _shootWeapon, and Buff adds
 * _buffData to itself and allied entities. Move events toggle IsAttackMoving for other code to
 * read. OnEnable links both weapons back to this component after any reference data has rebuilt
 * the melee weapon and slash effect.
 */
using NaughtyAttributes;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Mortal.Battle
{
  /// <summary>
  /// Special_404_Npc：404 專屬 NPC，支援近戰（前方扇形）、中距離（前方矩形）與增益法術三種招式。
  /// 動畫事件 OnAttack1 觸發時依 NextAction 出招。
  /// </summary>
  public class Special_404_Npc : MonoBehaviour, IAttackCharacter, IMeleeCharacter
  {
    // 固定常數：遠程判定在 Y 軸的半高
    private const float SHOOT_HALF_HEIGHT = 2f;

    // 取用的元件快取
    private Character _character;
    private NpcCharacter _npcCharacter;

    [Header("武器")]
    [SerializeField]
    [Label("武器參考資料(可不設定)")]
    private WeaponReferenceData _weaponReferenceData;

    [SerializeField]
    [Label("武器生成點")]
    private Transform _weaponTransform;

    [SerializeField]
    [Label("武器")]
    private MeleeWeapon _weapon;

    [SerializeField]
    [Label("揮動特效生成點")]
    private Transform _attackEffectPoint;

    [SerializeField]
    [Label("揮動特效")]
    private ParticleSystem _slashEffect;


    [Header("近戰攻擊")]
    [SerializeField]
    [Label("攻擊半徑(自身為中心)")]
    private float _attackRadius = 1.5f;

    [SerializeField]
    [Label("攻擊角度")]
    [Tooltip("與面向水平軸的夾角，90 = 前方半圓，180 = 整圈")]
    [Range(0, 180)]
    private float _attackAngle = 90f;

    [SerializeField]
    [Label("出招距離")]
    private float _meleeTriggerDistance = 2f;


    [Header("中距離攻擊")]
    [SerializeField]
    [Label("武器")]
    [Tooltip("中距離攻擊專用的武器，與近戰分開設定：傷害、爆擊由 WeaponDamageStatController 設定，命中特效、音效、判定圖層由 MeleeWeapon 設定")]
    private MeleeWeapon _shootWeapon;

    [SerializeField]
    [Label("出招距離")]
    private float _shootTriggerDistance = 6f;

    /// <summary>
    /// Full length of the hit box along the facing. The box starts at the NPC and ends _shootLength
    /// ahead, so 6 covers 0 to 6 units in front.
    /// </summary>
    [SerializeField]
    [Label("判定長度(前方)")]
    [Tooltip("由自身往面向方向延伸的長度，建議不小於出招距離")]
    [MinValue(0)]
    private float _shootLength = 6f;

    /// <summary>
    /// Depth of the box on z, halved like the length to form the half extents.
    /// </summary>
    [SerializeField]
    [Label("判定寬度(前後縱深)")]
    [MinValue(0)]
    private float _shootWidth = 1f;

    /// <summary>
    /// Passed to AttackBox as the force along the horizontal facing.
    /// </summary>
    [SerializeField]
    [Label("擊退力道(0 = 不擊退)")]
    [Tooltip("沿出手方向水平擊退，取代武器本身的擊退設定")]
    [MinValue(0)]
    private float _shootForce = 0f;

    [SerializeField]
    [Label("出手特效(可不設定)")]
    private ParticleSystem _shootEffect;

    [SerializeField]
    [Label("範圍特效(可不設定)")]
    [Tooltip("在判定矩形中心生成，預設朝右，面向左時會水平翻轉")]
    private GameObject _shootAreaEffectPrefab;


    [SerializeField]
    [Label("後退距離")]
    [MinValue(0)]
    private float _retreatDistance = 3f;

    [SerializeField]
    [Label("後退速度加成")]
    private float _retreatSpeed = 1f;


    [Header("增益法術")]
    [SerializeField]
    [Label("增益效果")]
    private BuffData _buffData;

    [SerializeField]
    [Label("施放特效(可不設定)")]
    private ParticleSystem _buffEffect;


    [Header("招式權重")]
    [SerializeField]
    [Label("近戰攻擊")]
    [MinValue(0)]
    private float _meleeWeight = 5f;

    /// <summary>
    /// Weights are relative, not percentages: 5, 3 and 2 give Melee 50%, Shoot 30% and Buff 20% in
    /// SelectNextAction.
    /// </summary>
    [SerializeField]
    [Label("中距離攻擊")]
    [MinValue(0)]
    private float _shootWeight = 3f;

    [SerializeField]
    [Label("增益法術")]
    [MinValue(0)]
    private float _buffWeight = 2f;


    [Header("動畫事件")]
    [SerializeField]
    private Special_404_NpcAnimationEvent _characterAnimationEvent;

    #region AI 可讀屬性
    /// <summary>近戰攻擊半徑</summary>
    public float AttackRadius => _attackRadius;

    /// <summary>近戰攻擊角度(整角)</summary>
    public float AttackRangeAngle => _attackAngle;

    /// <summary>近戰出招距離</summary>
    public float MeleeTriggerDistance => _meleeTriggerDistance;

    /// <summary>中距離出招距離</summary>
    public float ShootTriggerDistance => _shootTriggerDistance;

    /// <summary>後退距離</summary>
    public float RetreatDistance => _retreatDistance;

    /// <summary>後退速度加成</summary>
    public float RetreatSpeed => _retreatSpeed;

    /// <summary>當前是否處於後退攻擊移動狀態（OnMoveStart ~ OnMoveEnd）</summary>
    public bool IsAttackMoving { get; set; }

    /// <summary>下一個要出的動作（動畫事件觸發時執行）</summary>
    public Special_404_NpcActionType NextAction { get; private set; }

    /// <summary>遠程判定面向方向（x 小於 0 朝左，否則朝右）</summary>
    public Vector3 ShootDirection { get; set; } = Vector3.right;
    #endregion

    // 中距離判定回填的 Entity 容器（AttackBox 需要 List，避免每次出招都 new）
    private readonly List<Entity> _hitEntities = new List<Entity>();

    void Awake()
    {
      // Character and NpcCharacter are read from the same GameObject; MeleeHit, CastBuff and the
      // animation triggers use them.
      _character = GetComponent<Character>();
      _npcCharacter = GetComponent<NpcCharacter>();

      // 動畫事件接線
      _characterAnimationEvent.OnAttack1 += CharacterAttackHandler_1;
      _characterAnimationEvent.OnMoveStart += CharacterMoveStartHandler;
      _characterAnimationEvent.OnMoveEnd += CharacterMoveEndHandler;
      // OnEnd also clears IsAttackMoving, so the flag does not stay set when the animation ends
      // without a MoveEnd event.
      _characterAnimationEvent.OnEnd += CharacterMoveEndHandler;
    }

    void OnEnable()
    {
      // Runs on every enable, so reference data rebuilds the weapon each time before the links
      // below. Without reference data the serialized _weapon is used as is.
      if (_weaponReferenceData != null)
      {
        WeaponReferenceItem item = _weaponReferenceData.GetItem();
        Setup(item);
      }

      _weapon.MeleeCharacter = this;
      _weapon.Character = _character;

      if (_shootWeapon != null)
      {
        _shootWeapon.MeleeCharacter = this;
        _shootWeapon.Character = _character;
      }
    }

    #region 裝備
    /// <summary>
    /// 套用武器參考資料（清除舊武器與舊特效，建立新武器與新揮動特效）
    /// </summary>
    /// <param name="item">武器參考資料</param>
    public void Setup(WeaponReferenceItem item)
    {
      // 清除舊武器與舊特效
      foreach (Transform child in _weaponTransform)
      {
        // Destroy takes effect at the end of the frame, so the old children still exist while the
        // new ones are instantiated beside them.
        Destroy(child.gameObject);
      }
      foreach (Transform child in _attackEffectPoint)
      {
        Destroy(child.gameObject);
      }

      // 武器
      GameObject weaponLauncherObject = Instantiate(item.WeaponLauncherPrefab, _weaponTransform, false);
      // The new MeleeWeapon replaces _weapon. Its MeleeCharacter and Character are set in OnEnable
      // after this call.
      _weapon = weaponLauncherObject.GetComponent<MeleeWeapon>();

      // 揮動特效
      GameObject slashObject = Instantiate(item.FireVFX, _attackEffectPoint, false);
      _slashEffect = slashObject.GetComponent<ParticleSystem>();
    }
    #endregion

    #region 動畫事件
    // Attack1：由目前 NextAction 決定執行近戰、中距離或施放增益
    private void CharacterAttackHandler_1()
    {
      // NextAction is read when the event fires, so a SelectNextAction call between the trigger
      // and the event changes the attack that lands.
      switch (NextAction)
      {
        case Special_404_NpcActionType.Melee:
          MeleeHit();
          break;
        case Special_404_NpcActionType.Shoot:
          ShootHit();
          break;
        case Special_404_NpcActionType.Buff:
          CastBuff();
          break;
      }
    }

    private void CharacterMoveStartHandler()
    {
      IsAttackMoving = true;
    }

    private void CharacterMoveEndHandler()
    {
      IsAttackMoving = false;
    }
    #endregion

    #region 出招
    /// <summary>
    /// 觸發 Attack1 動畫
    /// </summary>
    public void Attack1()
    {
      _character.Animation.TriggerAttack1();
    }

    /// <summary>
    /// 觸發 Attack2 動畫（中距離攻擊）
    /// </summary>
    public void Shoot()
    {
      _character.Animation.TriggerAttack2();
    }

    /// <summary>
    /// 觸發 Attack3 動畫（增益法術）
    /// </summary>
    public void Buff()
    {
      _character.Animation.TriggerAttack3();
    }

    /// <summary>
    /// 近戰攻擊：出攻擊特效，並朝目標方向交由武器揮擊
    /// </summary>
    private void MeleeHit()
    {
      // 攻擊特效
      if (_slashEffect != null)
      {
        _slashEffect.Play();
      }

      // 面向目標取方向，無目標時朝右
      Vector3 direction = Vector3.right;
      if (_npcCharacter.CurrentTarget != null)
      {
        direction = Vector3Extensions.DirectionIgnoreUpAxis(_npcCharacter.CurrentTarget.position, transform.position);
      }

      // 委託給武器揮擊
      _weapon.Attack(direction);
    }

    /// <summary>
    /// 中距離攻擊：在角色正前方生成矩形判定，交由武器結算傷害/爆擊/擊退/命中特效
    /// </summary>
    private void ShootHit()
    {
      // 出手特效
      if (_shootEffect != null)
      {
        _shootEffect.Play();
      }

      // The shoot effect has already played by this point, so it still shows when the weapon is
      // missing.
      if (_shootWeapon == null)
      {
        Debug.LogWarning(name + " 沒有設定中距離攻擊的武器");
        return;
      }

      // 依 ShootDirection 的正負號決定左右
      Vector3 direction = ShootDirection.x < 0f ? Vector3.left : Vector3.right;

      // 矩形中心：自身位置往前推半個長度
      Vector3 center = transform.position + direction * (_shootLength * 0.5f);

      // 矩形範圍特效
      if (_shootAreaEffectPrefab != null)
      {
        // Scale x becomes |x| times direction.x, that is +|x| facing right and -|x| facing left,
        // mirroring the prefab however it was scaled.
        GameObject areaEffect = EffectManager.Instance.CreateVFX(_shootAreaEffectPrefab, center);
        Vector3 areaScale = areaEffect.transform.localScale;
        areaScale.x = Mathf.Abs(areaScale.x) * direction.x;
        areaEffect.transform.localScale = areaScale;
        areaEffect.SetActive(true);
      }

      // 委託給武器矩形攻擊
      _hitEntities.Clear();
      // _hitEntities is cleared before each call and handed to AttackBox to fill. Example with
      // length 6 and width 1 facing left: the center is 3 units left and the half extents are (3,
      // 2, 0.5).
      _shootWeapon.AttackBox(center, GetShootHalfExtents(), 1f, _hitEntities, direction, _shootForce);
    }

    /// <summary>
    /// 遠程矩形半邊長：x = _shootLength * 0.5、y = SHOOT_HALF_HEIGHT、z = _shootWidth * 0.5
    /// </summary>
    private Vector3 GetShootHalfExtents()
    {
      return new Vector3(_shootLength * 0.5f, SHOOT_HALF_HEIGHT, _shootWidth * 0.5f);
    }

    /// <summary>
    /// 增益法術：對自身與可被選取的友方施放 BuffData 狀態效果
    /// </summary>
    private void CastBuff()
    {
      // 施放特效
      if (_buffEffect != null)
      {
        _buffEffect.Play();
      }

      if (_buffData == null)
      {
        Debug.LogWarning(name + " 沒有設定增益效果");
        return;
      }

      Entity entity = _character.Entity;

      foreach (Entity target in EntityManager.Instance.AllEntities)
      {
        if (target == null)
          continue;

        // The caster is buffed even if it cannot be targeted. Other entities need CanTargeted and
        // an allied type.
        bool isSelf = target == entity;
        bool isAlly = target.CanTargeted && IsBuffTargetType(entity.CurrentType, target.CurrentType);

        // 自身與友方套用增益，不影響對立方
        if (!isSelf && !isAlly)
          continue;

        // Entities without a Character component are skipped.
        Character character = target.GetComponent<Character>();
        if (character != null)
        {
          character.StateEffect.AddBuff(_buffData);
        }
      }
    }

    /// <summary>
    /// 敵我判定：目標是否為施放者的友方
    /// </summary>
    /// <param name="selfType">施放者類型</param>
    /// <param name="targetType">判定目標類型</param>
    private bool IsBuffTargetType(EntityType selfType, EntityType targetType)
    {
      // Friend casters buff Friend and Player entities, and Enemy casters buff only Enemy ones.
      // Any other caster type buffs only itself.
      switch (selfType)
      {
        case EntityType.Friend:
          return targetType == EntityType.Friend || targetType == EntityType.Player;
        case EntityType.Enemy:
          return targetType == EntityType.Enemy;
        default:
          return false;
      }
    }
    #endregion

    #region 選招
    /// <summary>
    /// 依權重隨機選擇下一個出招
    /// </summary>
    public void SelectNextAction()
    {
      float totalWeight = _meleeWeight + _shootWeight + _buffWeight;

      // When all weights are zero the NPC falls back to Melee.
      if (totalWeight <= 0f)
      {
        NextAction = Special_404_NpcActionType.Melee;
        return;
      }

      // random lies in [0, total]. With weights 5, 3 and 2, a value of 6.4 is past 5 but below 8,
      // so Shoot is chosen. Random.value can be exactly 1, which lands in Buff.
      float random = UnityEngine.Random.value * totalWeight;

      if (random < _meleeWeight)
      {
        NextAction = Special_404_NpcActionType.Melee;
      }
      else if (random < _meleeWeight + _shootWeight)
      {
        NextAction = Special_404_NpcActionType.Shoot;
      }
      else
      {
        NextAction = Special_404_NpcActionType.Buff;
      }
    }
    #endregion

    #region 測試工具
    void OnDrawGizmosSelected()
    {
      //近戰攻擊
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(transform.position, _attackRadius);

      //近戰出招
      Gizmos.color = Color.yellow;
      Gizmos.DrawWireSphere(transform.position, _meleeTriggerDistance);

      //中距離出招
      Gizmos.color = Color.cyan;
      Gizmos.DrawWireSphere(transform.position, _shootTriggerDistance);

      // 遠程矩形（左、右兩側；高度固定 SHOOT_HALF_HEIGHT * 2）
      Gizmos.color = Color.magenta;
      // Both sides are drawn because ShootHit picks left or right from ShootDirection only when it
      // fires.
      Vector3 shootSize = GetShootHalfExtents() * 2f;
      Gizmos.DrawWireCube(transform.position + Vector3.right * (_shootLength * 0.5f), shootSize);
      Gizmos.DrawWireCube(transform.position + Vector3.left * (_shootLength * 0.5f), shootSize);
    }
    #endregion
  }
}
