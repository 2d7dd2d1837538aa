/*
 * Gives an NPC a two-radius, time-based awareness of the player. While `_active` is set, each
 * `Update` probes only the player layer with a non-allocating sphere overlap. Before detection,
 * one timer fills while a player is inside the outer radius and drains otherwise. When the timer
 * reaches `_maxDetectTime`, the NPC turns angry, targets the hit `Entity` and shows a localized
 * line. After detection the smaller inner radius is probed instead, and the same timer drains
 * while the player is absent until it falls to about zero, which clears the anger, the target and
 * the flag.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class DetectPlayer : MonoBehaviour
    {
        [SerializeField]
        private bool _active;

        [SerializeField]
        private float _detectOutsideRadius = 3f;

        [SerializeField]
        private float _detectInsideRadius = 1.1f;

        [SerializeField]
        private float _maxDetectTime = 5f;

        [SerializeField]
        private float _maxCancelDetectTime = 5f;

        [SerializeField]
        private bool _debug;

        public bool IsDetect => _isDetect;

        private NpcCharacter _npcCharacter;

        /// <summary>
        /// One-slot buffer: `OverlapSphereNonAlloc` stores at most one collider here, so the
        /// returned count is 0 or 1 and only the first hit player can become the target.
        /// </summary>
        private Collider[] _detectCollider = new Collider[1];

        private bool _isDetect;
        /// <summary>
        /// A single timer shared by both phases: it counts up toward `_maxDetectTime` before
        /// detection, carries its value over, and is then held or drained after detection.
        /// </summary>
        private float _currentDetectTime;

        private void Awake()
        {
            _npcCharacter = GetComponent<NpcCharacter>();
        }

        private void Update()
        {
            if (!_active)
            {
                return;
            }

            float deltaTime = Time.deltaTime;

            Vector3 pos = transform.position;

            int layerMask = 1 << LayersConfig.Player;

            // 偵測
            if (!_isDetect)
            {
                var outDetectNum = Physics.OverlapSphereNonAlloc(pos, _detectOutsideRadius, _detectCollider, layerMask);

                if (outDetectNum > 0)
                {
                    // Capping stops the timer from running past the threshold; with the default 5
                    // s at 60 fps, about 300 frames inside the outer radius are needed.
                    if (_currentDetectTime < _maxDetectTime)
                    {
                        _currentDetectTime += deltaTime;
                    }

                    // This is a separate check rather than an else, so detection fires in the same
                    // frame the timer crosses the threshold, and also on the first frame after
                    // `SetDetectTimeToMax` while a player is in range.
                    if (_currentDetectTime >= _maxDetectTime)
                    {
                        // 生氣
                        _npcCharacter.Character.StateEffect.AddAngryEffect();

                        _isDetect = true;

                        // The buffer was just filled by this frame's overlap, so slot 0 is the
                        // player collider counted above; `GetComponent` yields null if that object
                        // has no `Entity`.
                        var entity = _detectCollider[0].GetComponent<Entity>();

                        _npcCharacter.SetTarget(entity);


                        var message = LocalizationManager.Instance.LocaleResolver.GetString("BattleDialog/HitPlayer");

                        _npcCharacter.ShowDialog(message, 2f);
                    }
                }
                else if (_currentDetectTime >= 0.01f)
                {
                    // Draining stops once the timer is at or below 0.01, so it can dip at most one
                    // frame's delta under that value.
                    _currentDetectTime -= deltaTime;
                }

                LogMessage($"outside number: {outDetectNum}");
            }

            // 不偵測
            if (_isDetect)
            {
                // After detection the smaller inner radius is used, so the player must come closer
                // to keep the NPC angry.
                var inDetectNum = Physics.OverlapSphereNonAlloc(pos, _detectInsideRadius, _detectCollider, layerMask);

                if (inDetectNum > 0)
                {
                    // While the player stays inside, the timer is topped up only to
                    // `_maxCancelDetectTime`; a timer already above that value is left where it
                    // is.
                    if (_currentDetectTime < _maxCancelDetectTime)
                    {
                        _currentDetectTime += deltaTime;
                    }
                }
                else
                {
                    // With both maxima at 5 s, about 5 s spent outside the inner radius calms the
                    // NPC.
                    _currentDetectTime -= deltaTime;
                }

                // Comparing against 0.01 rather than 0 tolerates float drift. After the reset the
                // next frame is back in the outer-radius phase with a near-zero timer, so the full
                // detect time must elapse again.
                if (_currentDetectTime <= 0.01f)
                {
                    _npcCharacter.Character.StateEffect.FinishEffect(StateEffectType.Angry);

                    _npcCharacter.SetTarget(null);

                    _isDetect = false;
                }

                LogMessage($"inside number: {inDetectNum}");
            }

            LogMessage($"is detect: {_isDetect}");
            LogMessage($"detect time: {_currentDetectTime}");
        }

        private void OnDrawGizmosSelected()
        {
            // Editor-only view when selected: gray marks the outer detect radius and yellow marks
            // the inner keep-detected radius.
            Gizmos.color = Color.gray;
            Gizmos.DrawWireSphere(transform.position, _detectOutsideRadius);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, _detectInsideRadius);
        }

        public void SetDetectTimeToMax()
        {
            // Fills the timer so the next outer-radius hit triggers detection at once; without a
            // player in range it simply drains again.
            _currentDetectTime = _maxDetectTime;
        }

        private void LogMessage(string message)
        {
            // Logs only when `_debug` is set, so the several per-frame messages cost nothing in
            // normal play.
            if (_debug)
                Debug.Log("[DetectPlayer]" + message);
        }
    }
}
