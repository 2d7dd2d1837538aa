/*
 * Drives one combat character's side of an exchange: it plays its actions as coroutines and
 * applies the hits that land on its target. Subclasses override the action coroutines, store the
 * hit flag and damage array, and call SetAnimationStart before playing a state. They then wait
 * until SetAnimationEnd clears the processing flag. While the animation runs, TakeDamage and
 * HandleDamage read the stored values to play the target's dodge, parry, block or hurt reaction
 * and to change its health one entry at a time. _takeDamageTime grows with each reaction and is
 * drained by WaitForTakeDamageTime, so the attacker holds until the target's response has had time
 * to show.
 */
using Mortal.Core;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    public abstract class CombatCharacterController : MonoBehaviour
    {
        private readonly int _addColor = Shader.PropertyToID("_AddColor");

        [SerializeField, Label("資料")]
        protected CombatStat _combatStat;

        [SerializeField, Label("右側")]
        protected bool _rightPosition = true;
        /// <summary>
        /// Facing flag passed to CombatManager.CreateVFX for attack and ultimate effects; the base
        /// returns false. Weapon and block effects pass false whatever this returns.
        /// </summary>
        protected virtual bool RightDirection => false;

        [SerializeField, Label("閃爍速度")]
        private float _flashSpeed = 5f;

        [SerializeField, Label("搖晃力度")]
        private float _shakeForce = 1.5f;

        /// <summary>
        /// Cap that HandleDamage clamps _takeDamageTime to after each step, so the attacker's
        /// post-hit wait never exceeds it (1 s by default).
        /// </summary>
        [SerializeField, Label("受擊最大等待時間")]
        private float _maxTakeDamageTime = 1f;

        [SerializeField, Label("閃爍物件"), ReorderableList]
        private SpriteRenderer[] _spritePart;

        /// <summary>
        /// Both are filled from singletons in Awake and stay null until Awake has run.
        /// </summary>
        private CombatManager _combatManager;
        private SoundManager _soundManager;

        [SerializeField, Label("動畫控制器")]
        protected Animator _animator;

        [SerializeField, Label("人物打擊點")]
        private Transform _hitPoint;
        [SerializeField, Label("武器發射點")]
        private Transform _weaponPoint;
        [SerializeField, Label("頭部位置")]
        private Transform _headPoint;
        [SerializeField, Label("防護位置")]
        private Transform _defensePoint;
        [SerializeField, Label("文字位置")]
        private Transform _textPoint;
        public Transform HitPoint => _hitPoint;
        public Transform HeadPoint => _headPoint;
        public Transform DefensePoint => _defensePoint;
        public Transform WeaponPoint => _weaponPoint;
        public Transform TextPoint => _textPoint;
        public bool RightPosition => _rightPosition;

        [Header("特效"), SerializeField, Label("備揍")]
        protected GameObject _blockEffectPrefab;
        [SerializeField, Label("捅人")]
        protected CombatVFXItem _attackEffectItem;
        [SerializeField, Label("暗器")]
        protected List<CombatVFXItem> _weaponEffectItem;
        [SerializeField, Label("絕招")]
        protected List<CombatVFXItem> _ultimateEffectItem;

        /// <summary>
        /// HandleDamage adds combo through it, and the enemy Hurt and Block check its IsDead.
        /// </summary>
        protected CombatActionController _sourceAction;
        /// <summary>
        /// The side hit by this character; TakeDamage plays reactions on its Character, and
        /// HandleDamage changes its health.
        /// </summary>
        protected CombatActionController _targetAction;
        protected bool _animationProcessing;
        /// <summary>
        /// Damage per hit from the last Attack, Weapon or Ultimate call. TakeDamage reads one entry
        /// by index, and HandleDamage applies every entry in order.
        /// </summary>
        protected int[] _damageArray;
        /// <summary>
        /// When false, TakeDamage shows a miss and HandleDamage does nothing.
        /// </summary>
        protected bool _isHit;
        /// <summary>
        /// Last state sent to the Animator, used to skip repeat Play calls.
        /// </summary>
        protected string _currentAnimState;
        /// <summary>
        /// Seconds the attacker still waits after its animation ends. It is set by
        /// SetAnimationStart, grown by reactions and drained by WaitForTakeDamageTime.
        /// </summary>
        protected float _takeDamageTime;

        private void Awake()
        {
            _soundManager = SoundManager.Instance;
            _combatManager = CombatManager.Instance;
        }

        #region 生命週期
        /// <summary>
        /// Only stores references; the enemy SetData reads _combatStat, so Setup must come first.
        /// </summary>
        public virtual void Setup(CombatActionController sourceAction, CombatActionController targetAction, CombatStat stat)
        {
            _sourceAction = sourceAction;
            _combatStat = stat;
            _targetAction = targetAction;
        }

        public virtual IEnumerator SetData()
        {
            yield return null;
        }

        public virtual void SetIdle(bool idle)
        {

        }

        public virtual void SetWeak(bool weak)
        {

        }

        public virtual bool CheckAnimationProcessing()
        {
            return _animationProcessing;
        }
        #endregion

        #region 動畫
        public virtual IEnumerator Flash(Color color)
        {
            yield return null;
        }

        /// <summary>
        /// Each frame moves the object to a random local offset within a circle of radius
        /// _shakeForce (1.5 by default). The loop condition is &lt;=, so a duration of 0 still
        /// shakes for one frame. It always ends at local (0,0,0), so any earlier local offset is
        /// lost.
        /// </summary>
        public virtual IEnumerator Shake(float duration)
        {
            float currentTime = 0;
            while (currentTime <= duration)
            {
                Vector2 pos = UnityEngine.Random.insideUnitCircle * _shakeForce;
                transform.localPosition = pos;
                currentTime += Time.deltaTime;
                yield return null;
            }
            transform.localPosition = new(0, 0, 0);
        }

        /// <summary>
        /// 詛咒
        /// </summary>
        public virtual IEnumerator Curse(int index)
        {
            yield return null;
        }

        public virtual IEnumerator Attack(int[] damage, bool isHit, string overrideAnim)
        {
            yield return null;
        }

        public virtual IEnumerator Weapon(int damage, bool isHit, string overrideAnim)
        {
            yield return null;
        }
        public virtual IEnumerator Ultimate(int[] damage, bool isHit, string overrideAnim)
        {
            yield return null;
        }

        public virtual IEnumerator Die(int index)
        {
            yield return null;

        }

        public virtual IEnumerator Block(int index)
        {
            yield return null;

        }

        /// <summary>
        /// 閃避
        /// </summary>
        public virtual IEnumerator Dodge()
        {
            yield return null;
        }

        /// <summary>
        /// 招架
        /// </summary>
        public virtual IEnumerator Parry()
        {
            yield return null;
        }

        public virtual IEnumerator Again()
        {
            yield return null;
        }

        public virtual IEnumerator Hurt()
        {
            yield return null;
        }

        public virtual IEnumerator UltimateComp()
        {
            yield return null;
        }

        /// <summary>
        /// 扣除血量承受需時
        /// </summary>
        public void TakeDamage(int index)
        {
            // Runs the reaction as its own coroutine so the caller returns at once; index picks
            // which _damageArray entry this hit uses.
            StartCoroutine(TakeDamageProcess(index));
        }

        private IEnumerator TakeDamageProcess(int index)
        {
            // Runs on the attacker but acts on the target's controller and character.
            _targetAction.HideDialog();
            if (!_isHit)
            {
                // Miss path: adds 0.5 s to the attacker's wait and shows a miss. It then plays
                // parry or dodge with the target's matching sound and holds for the same 0.5 s.
                float waitTime = 0.5f;
                _takeDamageTime += waitTime;
                _combatManager.DisplayMiss(_targetAction);
                if (_targetAction.CurrentActionResult.IsParry)
                {
                    _soundManager.PlaySound(_targetAction.Stat.Data.BlockSoundData.Key);
                    yield return _targetAction.Character.Parry();
                }
                else
                {
                    _soundManager.PlaySound(_targetAction.Stat.Data.DodgeSoundData.Key);
                    yield return _targetAction.Character.Dodge();
                }
                yield return new WaitForSeconds(waitTime);
            }
            else
            {
                yield return _targetAction.TriggerEffectDuringAttack();
                // An index past the end counts as 0 damage; for example, index 2 on a two-entry
                // array gives dmg 0.
                int dmg = _damageArray.Length > index ? _damageArray[index] : 0;
                // A blocking target takes priority over the damage value. The block VFX, the block
                // sound, Block(1) and a 0.2 s shake all start together, and both coroutines are
                // awaited.
                if (_targetAction.CurrentActionResult.Action == CombatActionType.備揍)
                {
                    _takeDamageTime += 0.5f;
                    _targetAction.Character.CreateBlockVFX();
                    _soundManager.PlaySound(_targetAction.Stat.Data.BlockSoundData.Key);
                    var block = StartCoroutine(_targetAction.Character.Block(1));
                    var shake = StartCoroutine(_targetAction.Shake(0.2f));
                    yield return block;
                    yield return shake;
                }
                else if (Mathf.Abs(dmg) > 0)
                {
                    // A target whose health percentage is already 0 gets no hurt, flash or shake.
                    if (_targetAction.Stat.CurrentHealthPct > 0)
                    {
                        _takeDamageTime += 0.5f;
                        _soundManager.PlaySound(_targetAction.Stat.Data.HurtSoundData.Key);
                        var hurt = StartCoroutine(_targetAction.Character.Hurt());
                        var flash = StartCoroutine(_targetAction.Flash(Color.white));
                        var shake = StartCoroutine(_targetAction.Shake(0.5f));
                        yield return hurt;
                        yield return flash;
                        yield return shake;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored damage after the reaction. Each entry adds 0.8 s, clamped to
        /// _maxTakeDamageTime; for example, 0.75 from SetAnimationStart plus 0.8 is 1.55, which
        /// clamps to 1.
        /// </summary>
        public IEnumerator HandleDamage()
        {
            if (!_isHit)
            {
                yield break;
            }
            // The check uses the sum, so {5,-5} totals 0. That goes to the else branch, which
            // shows 0 once and applies neither entry.
            int totalDamage = 0;
            foreach (var item in _damageArray)
            {
                totalDamage += item;
            }
            if (Mathf.Abs(totalDamage) > 0)
            {
                // Each entry in turn adds combo, shows its number and then changes health, and
                // each step is awaited before the next.
                foreach (var dmg in _damageArray)
                {
                    _takeDamageTime += 0.8f;
                    _takeDamageTime = Mathf.Clamp(_takeDamageTime, 0, _maxTakeDamageTime);
                    yield return _sourceAction.AddAttackCombo();
                    yield return _combatManager.DisplayHealth(dmg, _targetAction);
                    yield return _targetAction.ModifyHealth(dmg);


                }
            }
            else
            {
                _takeDamageTime += 0.8f;
                _takeDamageTime = Mathf.Clamp(_takeDamageTime, 0, _maxTakeDamageTime);
                yield return _combatManager.DisplayHealth(0, _targetAction);
            }
        }

        /// <summary>
        /// 動畫開始
        /// </summary>
        public void SetAnimationStart()
        {
            _animationProcessing = true;
            // Each action restarts the wait at 0.75 s, discarding any time left from before.
            _takeDamageTime = 0.75f;
        }

        /// <summary>
        /// 動畫結束
        /// </summary>
        public void SetAnimationEnd()
        {
            _animationProcessing = false;
        }
        #endregion

        #region vfx
        public void CreateAttackVFX() =>
            CreateVFX(_attackEffectItem.Prefab, GetVFXPosition(_attackEffectItem.Position), RightDirection);
        public void CreateWeaponVFX() =>
            CreateIndexWeaponVFX(0);
        /// <summary>
        /// The index must be within the list; CreateWeaponVFX uses entry 0.
        /// </summary>
        public void CreateIndexWeaponVFX(int index)
        {
            CombatVFXItem item = _weaponEffectItem[index];
            CreateVFX(item.Prefab, GetVFXPosition(item.Position), false);
        }
        public void CreateUltimateVFX() =>
            CreateIndexUltimateVFX(0);

        public void CreateIndexUltimateVFX(int index)
        {
            CombatVFXItem item = _ultimateEffectItem[index];
            CreateVFX(item.Prefab, GetVFXPosition(item.Position), RightDirection);
        }
        public void CreateBlockVFX() => CreateVFX(_blockEffectPrefab, DefensePoint.position, false);

        /// <summary>
        /// A null prefab is skipped, so a stat without that effect spawns nothing.
        /// </summary>
        public void CreateVFX(GameObject prefab, Vector3 position, bool right)
        {
            if (prefab != null)
            {
                _combatManager.CreateVFX(prefab, position, right);
            }
        }

        public void PlayAttackSound() =>
            _soundManager.PlaySound(_combatStat.AttackSoundData.Key);

        public void PlayUltimateSound() =>
            _soundManager.PlaySound(_combatStat.UltimateSoundData.Key);

        public void PlaySoundData(SoundData data) =>
            _soundManager.PlaySound(data.Key);


        /// <summary>
        /// Target positions come from the target's controller or Character, and self positions from
        /// this object's own points. Unknown values fall to default, which shares the target hit
        /// point case.
        /// </summary>
        public Vector3 GetVFXPosition(CombatVFXPosition position)
        {
            switch (position)
            {
                default:
                case CombatVFXPosition.敵人打擊點:
                    return _targetAction.HitPointTransform.position;
                case CombatVFXPosition.敵人頭部:
                    return _targetAction.Character.HeadPoint.position;
                case CombatVFXPosition.敵人武器發射點:
                    return _targetAction.Character.WeaponPoint.position;
                case CombatVFXPosition.敵人防禦點:
                    return _targetAction.Character.DefensePoint.position;
                case CombatVFXPosition.自身打擊點:
                    return HitPoint.position;
                case CombatVFXPosition.自身武器發射點:
                    return _weaponPoint.position;
                case CombatVFXPosition.自身頭部:
                    return _headPoint.position;
                case CombatVFXPosition.自身防禦點:
                    return _defensePoint.position;
            }

        }


        #endregion
        #region 動畫控制
        /// <summary>
        /// Asking for the same state twice in a row does not call Animator.Play again.
        /// </summary>
        public virtual void ChangeAnimationState(string state)
        {
            if (_currentAnimState == state) return;

            _currentAnimState = state;
            _animator.Play(state);
        }

        /// <summary>
        /// Sets the Animator's playback multiplier: 1 is normal and 0 freezes it.
        /// </summary>
        public void PlaySpeed(float speed)
        {
            _animator.speed = speed;
        }

        /// <summary>
        /// Decrements by each frame's delta until the value reaches 0 or below, then zeroes it so
        /// later additions start from 0. For example, 1 s at 60 fps takes about 60 frames.
        /// </summary>
        protected IEnumerator WaitForTakeDamageTime()
        {
            while (_takeDamageTime > 0)
            {
                _takeDamageTime -= Time.deltaTime;
                yield return null;
            }
            _takeDamageTime = 0;

        }
        #endregion


    }
}
