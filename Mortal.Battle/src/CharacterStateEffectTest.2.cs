/*
 * Test harness that applies status effects to the character on this object from the number keys:
 * poison, paralysis, two kinds of slow, stun, weakness and chaos on keys 1 to 7. Both components
 * are fetched in Awake from the same GameObject.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterStateEffectTest : MonoBehaviour
    {
        private Character _character;
        private CharacterStateEffect _characterStateEffect;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _characterStateEffect = GetComponent<CharacterStateEffect>();
        }

        private void Update()
        {
            //毒素累积
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                _characterStateEffect.AddPoisonValue(100f, 0.05f,0.1f, 0.1f);
            }
            //麻痹累积
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                _characterStateEffect.AddParalysisValue(100f, 0.5f, 0.5f);
            }
            //减速
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                // Random.value is in [0, 1], so key 3 applies a slow of random strength for 3
                // seconds and logs the value used.
                var value = Random.value;
                _characterStateEffect.AddSlowEffect(value, 3f);
                Debug.Log($"Test character slow effect {value}");
            }
            //减速
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                // A duration of 999999 seconds keeps the slow on for the rest of any test session.
                _characterStateEffect.AddSlowEffect(0.3f, 999999f);
                Debug.Log($"Test character slow effect 0.3 forever.");
            }
            //眩晕
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                _characterStateEffect.AddStunEffect(1f);
            }
            //虚弱
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                _characterStateEffect.AddWeakValue(100, 0.5f, 0.5f, 0.5f, 10f);
            }
            //魅惑
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                _characterStateEffect.AddChaosEffect();
            }
        }
    }
}
