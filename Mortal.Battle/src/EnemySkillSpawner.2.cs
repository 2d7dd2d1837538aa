/*
 * Repeatedly casts one configured battle skill after Initialize. It first waits the inherited
 * delay, then loops forever: it spawns the skill prefab at a target position, reports the cast to
 * SkillManager, waits on the skill's Init, and then waits the cooldown. The target is the player
 * when _focusPlayer is set. Otherwise it is a random Friend or Player entity, falling back to the
 * world origin. The started coroutine is stored, and OnDestroy calls the inherited Stop.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class EnemySkillSpawner : WeaponSpawner
    {
        #region Serialize Field
        
        [SerializeField]
        private BattleSkillData _data;
        
        [SerializeField]
        private bool _focusPlayer;
        
        #endregion

        #region Field

        private Coroutine _fireCorotine;

        private PlayerCharacter _player;

        #endregion
        
        #region Monobehavior

        private void Awake()
        {
            // The player is looked up once here, and GetPosition reads it only when _focusPlayer
            // is true.
            _player = FindObjectOfType<PlayerCharacter>();
        }

        private void OnDestroy()
        {
            Stop();
        }

        #endregion

        #region Public Method

        public override void Initialize()
        {
            _fireCorotine = StartCoroutine(CastAttack());
        }

        #endregion

        #region Private Method
        
        private IEnumerator CastAttack()
        {
            // The cooldown wait is created once and reused on every loop pass.
            var wait  = new WaitForSeconds(_data.CoolDownTime);
            yield return new WaitForSeconds(_delayFireSecond);
            
            while (true)
            {
                var pos = GetPosition();
                var dir = Vector3.left;
                
                var skill = Instantiate(_data.Prefab,pos,Quaternion.identity).GetComponent<BattleSkillController>();
                SkillManager.Instance.CastEnemySkill(_data);
                // Yielding what Init returns makes the loop wait on it, so the cooldown counts
                // from the end of the cast rather than from the spawn.
                yield return skill.Init(dir);
                
                yield return wait;
            }
        }

        private Vector3 GetPosition()
        {
            if (_focusPlayer)
            {
                return _player.transform.position;
            }
            
            // Entities are searched again on every cast, so ones added or removed since the last
            // cast are taken into account.
            var fs = FindObjectsOfType<Entity>().Where(x =>
                    x.CurrentType == EntityType.Friend || x.CurrentType == EntityType.Player)
                .ToArray();
            if (fs.Length == 0)
            {
                return Vector3.zero;
            }
            // The integer Range excludes its upper bound, so 3 matching entities give an index of
            // 0, 1 or 2.
            var rndIndex = UnityEngine.Random.Range(0, fs.Length);
            var randomEntity = fs[rndIndex];
            if (randomEntity != null)
            {
                return randomEntity.transform.position;
            }
            
            return Vector3.zero;
        }
        
        #endregion
    }
}
