/*
 * Debug harness that applies status effects to this character when number keys are pressed. Key 1
 * adds poison, 2 paralysis, 3 a slow of random strength for 3 seconds, 4 a 0.3 slow with a very
 * long duration, 5 a 1 second stun, 6 weakness and 7 chaos. Both components are fetched from this
 * GameObject in Awake.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterStateEffectTest : MonoBehaviour
    {
        private Character _character;
        private CharacterStateEffect _characterStateEffect;
        void Awake()
        {
            _character = GetComponent<Character>();
            _characterStateEffect = GetComponent<CharacterStateEffect>();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                _characterStateEffect.AddPoisonValue(100f, 0.05f, 0.1f, 0.1f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                _characterStateEffect.AddParalysisValue(100f, 0.5f, 0.5f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                // Random.value lies in [0, 1], so each press of 3 tries a different strength, and
                // the value is logged so it can be matched to what is seen.
                float slow = Random.value;
                _characterStateEffect.AddSlowEffect(slow, 3f);
                Debug.Log($"Test character slow effect {slow}");
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                // 999999 seconds is about 11.6 days, long enough to act as permanent during a
                // test.
                _characterStateEffect.AddSlowEffect(0.3f, 999999f);
                Debug.Log($"Test character slow effect 0.3 forever.");
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                _characterStateEffect.AddStunEffect(1f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                _characterStateEffect.AddWeakValue(100, 0.5f, 0.5f, 0.5f, 10f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                _characterStateEffect.AddChaosEffect();
            }
        }
    }
}
