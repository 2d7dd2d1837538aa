/*
 * Repeatedly casts an enemy skill from BattleSkillData at a chosen position. Awake caches the
 * PlayerCharacter, and Initialize starts CastAttack. CastAttack waits _delayFireSecond, then in
 * each round picks a position and instantiates the skill prefab there. It notifies SkillManager
 * and waits for the controller's Init to finish before the cooldown. OnDestroy calls Stop so the
 * loop ends with the object.
 */
using System.Collections;
using System.Linq;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class EnemySkillSpawner : WeaponSpawner
    {
        [SerializeField]
        private bool _focusPlayer;
        [SerializeField]
        private BattleSkillData _data;

        private Coroutine _fireCorotine;

        private PlayerCharacter _player;


        private void Awake()
        {
            _player = FindObjectOfType<PlayerCharacter>();
        }

        private void OnDestroy()
        {
            Stop();
        }

        public override void Initialize()
        {
            _fireCorotine = StartCoroutine(CastAttack());
        }

        private IEnumerator CastAttack()
        {
            // Built once, so a change to CoolDownTime after the loop starts has no effect.
            var cd = new WaitForSeconds(_data.CoolDownTime);

            yield return new WaitForSeconds(_delayFireSecond);
            while (true)
            {
                var playerPos = GetPosition();
                var forward = Vector3.left;

                var controllerInstance = Instantiate(_data.Prefab, playerPos, Quaternion.identity).GetComponent<BattleSkillController>();

                SkillManager.Instance.CastEnemySkill(_data);
                yield return controllerInstance.Init(forward);


                yield return cd;
            }

        }

        private Vector3 GetPosition()
        {

            if (_focusPlayer)
            {
                return _player.transform.position;
            }

            // Without _focusPlayer, a random Entity of type Friend or Player is chosen; if none is
            // found, the skill lands at the world origin.
            var friends = FindObjectsOfType<Entity>().Where(x => x.CurrentType == EntityType.Friend || x.CurrentType == EntityType.Player).ToArray();

            int range = Random.Range(0, friends.Length);

            var target = friends.Length > 0 ? friends[range] : null;

            if (target != null)
            {
                return target.transform.position;
            }

            return Vector3.zero;
        }
    }
}
