using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// Shared NPC component. It caches `Character` and `ISearchTarget`, binds the ready point to
    /// the parent spawn point, and holds the current target, dodge and attack timestamps, flee
    /// chance and speech bubble. `ActionProcessing` forwards to `Character`; states set it, and the
    /// animation end event clears it. `Start` begins random chatter only if dialog keys were
    /// supplied earlier through `SetDialogData`. `OnDestroy` unsubscribes and stops both
    /// coroutines. `DropItem` rolls loot and spawns pooled items.
    /// </summary>
    public class NpcCharacter : MonoBehaviour
    {
        [SerializeField]
        private FireRate _fireRateData;

        [SerializeField]
        private CohesionData _cohesionData;

        [SerializeField]
        private RelaxWaterLevelData _relaxWaterData;

        [SerializeField]
        private BattleDialogPanel _dialogPanel;

        [Header("General Setting")]
        [SerializeField]
        private float _talkRangeMin = 6;

        [SerializeField]
        private float _talkRangeMax = 9;

        [SerializeField]
        private float _talkRate = 0.15f;

        [SerializeField]
        [Range(0, 100)]
        private float _nearestDistance = 1;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("發生逃亡可能的血量百分比")]
        private float _fleeHealthPct = 0.5f;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("發生逃亡機率")]
        private float _fleeRate = 0.5f;

        [SerializeField]
        [Label("衝刺時間")]
        private float _maxDodgeTime = 1f;

        [SerializeField]
        [Label("攻擊動作時間")]
        private float _maxAttackTime = 1f;

        protected readonly float _maxCheckStatusSeconds = 0.5f;
        /// <summary>
        /// `Vector3.zero` marks "not computed yet" for `GetFleePosition`'s cache.
        /// </summary>
        protected Vector3 _fleePosition = Vector3.zero;

        [Header("掉落物品")]
        [SerializeField]
        [Label("掉落率")]
        [MinValue(0)]
        [MaxValue(1)]
        private float _dropItemRate;

        [SerializeField]
        [Label("物品")]
        private DropItemType[] _dropItemType;
        /// <summary>
        /// Filled by `SetDialogData`; it must be set before `Start` for chatter to begin.
        /// </summary>
        private string[] _dialogKeyArray;
        [SerializeField]
        private CharacterAnimationEvent _animationEvent;

        public bool ActionProcessing
        {
            get => _character.ActionProcessing;
            set => _character.ActionProcessing = value;
        }

        public float FireRate => _fireRateData.Seconds;
        public Entity CurrentTargetEntity { get; set; }
        public float FleeHealthPct => _fleeHealthPct;
        public float FleeRate => _fleeRate;
        public float CurrentDodgeTime => _currentDodgeTime;
        public float CurrentAttackTime => _currentAttackTime;
        public float MaxDodgeTime => _maxDodgeTime;
        public float MaxAttackTime => _maxAttackTime;
        public int Cohesion => _cohesionData.Value;
        public ISearchTarget SearchTarget => _searchTarget;
        public Character Character => _character;

        /// <summary>
        /// Derived from `CurrentTargetEntity`; null when there is no target.
        /// </summary>
        public Transform CurrentTarget
        {
            get
            {
                if (CurrentTargetEntity == null)
                {
                    return null;
                }

                return CurrentTargetEntity.transform;
            }
        }
        public float NearestDistance => _nearestDistance;

        private Character _character;
        private Coroutine _dialogCoroutine;

        protected float _currentDodgeTime;
        protected float _currentAttackTime;
        protected ISearchTarget _searchTarget;

        private void Awake()
        {
            _searchTarget = GetComponent<ISearchTarget>();

            _character = GetComponent<Character>();

            // Requires a `CharacterSpawnPoint` on this object or a parent.
            var point = GetComponentInParent<CharacterSpawnPoint>().transform;

            Character.SetReadyPoint(point);

            // When the data forbids fleeing, the flee chance is forced to zero.
            if (_relaxWaterData.Current.IsNotFlee)
            {
                _fleeRate = 0f;
            }
            else
            {
                var value = _cohesionData.Value;
            }

            ShowDialog("", 0f);
        }



        private void Start()
        {
            // Subscribed here and removed in `OnDestroy`, so the handler never outlives this
            // component.
            _animationEvent.OnEnd += AnimationOnEndHandler;

            if (_dialogKeyArray != null && _dialogKeyArray.Length > 0)
            {
                _talkCoroutine = StartCoroutine(StartDialog());
            }
        }

        private void OnDestroy()
        {
            _animationEvent.OnEnd -= AnimationOnEndHandler;

            
            if (_dialogCoroutine != null)
            {
                StopCoroutine(_dialogCoroutine);
                _dialogCoroutine = null;
            }

            if (_talkCoroutine != null)
            {
                StopCoroutine(_talkCoroutine);
                _talkCoroutine = null;
            }
        }

        private void AnimationOnEndHandler()
        {
            // Each animation end clears the flag that states raise on enter.
            ActionProcessing = false;
        }

        public void SetTarget(Entity target)
        {
            CurrentTargetEntity = target;
        }

        public Vector3 GetFleePosition()
        {
            // Cached after the first call. The result keeps the current y and z and takes x from
            // `OutsidePosition`: at (2,0,5) with an outside x of 20, the result is (20,0,5). A
            // result of exactly zero is recomputed on each call.
            if (_fleePosition != Vector3.zero)
            {
                return _fleePosition;
            }

            var pos = transform.position;

            _fleePosition = new Vector3(Character.OutsidePosition.x, pos.y, pos.z);

            return _fleePosition;
        }

        public void TowardTarget()
        {
            if (CurrentTarget == null)
            {
                return;
            }

            var direction = Vector3Extensions.DirectionIgnoreUpAxis(CurrentTarget.position, transform.position);

            // Faces only horizontally, using the sign of the x direction.
            Character.Animation.FlipX(direction.x);
        }

        public Vector3 GetTargetDirection()
        {
            if (CurrentTarget == null)
            {
                return Vector3.zero;
            }

            return Vector3Extensions.DirectionIgnoreUpAxis(CurrentTarget.position, transform.position);
        }

        public void ResetCurrentDodgeTime()
        {
            // Stamps the current time; predicates compare `Time.time` minus this stamp against a
            // duration.
            _currentDodgeTime = Time.time;
        }

        public void ResetCurrentAttackTime()
        {
            _currentAttackTime = Time.time;
        }

        public void NotFlee()
        {
            _fleeRate = 0f;
        }

        public void ShowDialog(string text, float duration = 2f)
        {
            if (_dialogPanel != null)
            {
                // Stops the previous bubble coroutine so only one timer drives the panel; with no
                // panel, nothing happens.
                if (_dialogCoroutine != null)
                {
                    StopCoroutine(_dialogCoroutine);
                }

                _dialogCoroutine = StartCoroutine(_dialogPanel.Show(text, duration));
            }
        }

        public void DropItem()
        {
            if (_dropItemType.Length == 0)
            {
                return;
            }

            // `Random.value` lies in [0,1]. An item drops only when the roll is below
            // `_dropItemRate`: with a rate of 0.3, a roll of 0.2 drops and 0.5 does not. A rate of
            // 0 never drops.
            var dropRate = Random.value;

            if (dropRate >= _dropItemRate)
            {
                return;
            }

            var index = Random.Range(0, _dropItemType.Length);

            var itemType = _dropItemType[index];

            var number = 1;

            if (itemType == DropItemType.銀兩)
            {
                // Integer `Random.Range` excludes the maximum, so 5 to 14 coins.
                number = Random.Range(5, 15);
            }

            var position = Character.EffectPoint.position;

            // Spawns items half a unit above the effect point.
            position.y += 0.5f;

            for (int i = 0; i < number; i++)
            {
                // Each loop takes a separate pooled item of the chosen type at the same position.
                DropItemPool.GetFromPool(_dropItemType[index])
                    .Setup(position,Quaternion.identity, 2f, 2.5f);
            }
        }

        private Coroutine _talkCoroutine;

        public void SetDialogData(BattleNpcDialogData data)
        {
            _dialogKeyArray = data.Key;
        }

        private IEnumerator StartDialog()
        {
            // The float `Random.Range` gives a first delay of 6 to 9 s with the defaults.
            var wait = new WaitForSeconds(Random.Range(_talkRangeMin, _talkRangeMax));

            yield return wait;


            while (true)
            {
                var probality = Random.value;

                // Each tick has a `_talkRate` chance to speak; at 0.15 with ticks averaging 7.5 s,
                // that is about one line every 50 s.
                if (probality < _talkRate)
                {
                    var index = Random.Range(0, _dialogKeyArray.Length);

                    var key = _dialogKeyArray[index];

                    // Keys are looked up under the BattleDialog/ prefix, the same table
                    // `DetectPlayer` uses.
                    var message = LocalizationManager.Instance.LocaleResolver.GetString("BattleDialog/" + key);

                    ShowDialog(message, 4f);
                }

                // A fresh wait each loop keeps the intervals random.
                wait = new WaitForSeconds(Random.Range(_talkRangeMin, _talkRangeMax));

                yield return wait;
            }
        }
    }
}
