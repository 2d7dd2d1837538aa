using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class NeutralNpc_01 : MonoBehaviour
    {
        [Header("陷阱")]
        [SerializeField]
        private GameObject[] _trapPrefabs;

        [Header("Setting")]
        [SerializeField]
        [Label("逃跑移動時間")]
        private float _fleeMoveDuration = 2f;
        [SerializeField]
        [Label("逃跑移動速度")]
        private float _dashMoveSpeed = 1f;
        [SerializeField]
        [Label("移動動作頻率")]
        private float _useMoveAction = 0.5f;
        [SerializeField]
        [Label("快跑動作頻率")]
        private float _useDashAction = 0.5f;

        [SerializeField]
        [Tooltip("放置機率")]
        [Range(0f, 1f)]
        private float _castRate = 0.5f;

        [Header("特效")]
        [SerializeField]
        private NeutralNpcAnimationEvent_01 _characterAnimationEvent;
        public float FleeMoveDuraion => _fleeMoveDuration;
        public float DashMoveSpeed => _dashMoveSpeed;
        public float UseMoveAction => _useMoveAction;
        public float UseDashAction => _useDashAction;

        public float ActionRandomValue_1 { get; private set; }
        public float ActionRandomValue_2 { get; private set; }

        private Character _character;
        private NpcCharacter _npcCharacter;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            
        }

        public void Setup(WeaponReferenceItem item)
        {
            
        }

        private void CharacterDieHandler()
        {
            if (CanCastTrap())
            {
                int index = Random.Range(0, _trapPrefabs.Length);
                Instantiate(_trapPrefabs[index], transform.position, Quaternion.identity);
            }
        }

        private void CharacterAnimationEndHandler()
        {
            
        }

#if UNITY_EDITOR
        private void OnDrawGizmosSelected()
        {

        }
#endif
        private bool CanCastTrap()
        {
            if (_trapPrefabs.Length == 0)
            {
                return false;
            }

            return Random.Range(0f, 1f) <= _castRate;
        }

        public void SetActionRandomValue_1()
        {
            ActionRandomValue_1 = Random.value;
        }

        public void SetActionRandomValue_2()
        {
            ActionRandomValue_2 = Random.value;
        }
    }
}
