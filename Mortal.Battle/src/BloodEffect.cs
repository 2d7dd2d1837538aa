/*
 * Can switch off blood particles once, when the object wakes. With _enableBlood off, Awake stops
 * emission on each listed blood system and removes the listed sub-emitters from this object's own
 * ParticleSystem.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      public class BloodEffect : MonoBehaviour {
            [SerializeField] private bool _enableBlood = true;
            private ParticleSystem _particleSystem = null;
            [SerializeField] private ParticleSystem[] _bloodEffects = null;
            [SerializeField] private int[] _subEmitterIndex = null;


            void Awake () {
                  _particleSystem = GetComponent<ParticleSystem>();

                  //關閉噴血
                  if(!_enableBlood) {
                        foreach(var effect in _bloodEffects) {
                              // The emission module is a struct handle, so setting enabled on this
                              // local copy still writes through to the particle system.
                              var emission = effect.emission;
                              emission.enabled = false;
                        }
                        //ParticleSystem.SubEmittersModule
                        var subEmitters = _particleSystem.subEmitters;
                        // Removals run in list order, so each index is read against the list as
                        // already shortened; removing 0 then 0 drops the first two sub-emitters.
                        foreach(var index in _subEmitterIndex) subEmitters.RemoveSubEmitter(index);
                  }
            }
      }
}
