/*
 * Sizes and plays a particle effect from a single radius. Setup sets the start size of each
 * particle system in one group to radius times _radio, and the shape radius of each system in the
 * other group to the radius itself. PlayEffect and StopEffect act on the root ParticleSystem on
 * this object, which Awake caches. Call Setup before PlayEffect so new particles use the new
 * sizes.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      public class DropEffectVFX : MonoBehaviour {
            [SerializeField] private ParticleSystem[] _sizeParticle = null;
            [SerializeField] private ParticleSystem[] _shapeRadiusParticle = null;
            private ParticleSystem _root = null;
            /// <summary>
            /// Ratio from radius to particle size; for example radius 1.5 with the default 2 gives
            /// a start size of 3.
            /// </summary>
            [SerializeField, Label("半徑與尺寸比例")] private float _radio = 2;
            void Awake () {
                  _root = GetComponent<ParticleSystem>();
            }

			//啟動特效
            public void Setup(float radius) {
                  foreach(var psys in _sizeParticle) SetMainSize(psys, radius * _radio);
                  foreach(var psys in _shapeRadiusParticle) SetShapeRadius(psys, radius);
            }

            //開啟
            public void PlayEffect () {
                  // Play and Stop include child particle systems by default, so nested systems
                  // follow the root.
                  _root.Play();
            }
            //停止
            public void StopEffect() {
                  _root.Stop();
            }

            //修改最大半徑
            private void SetShapeRadius (ParticleSystem particleSystem, float radius) {
                  // Shape and main modules are struct handles that write through, so the system
                  // needs no reassignment.
                  var shapeModule = particleSystem.shape;
                  shapeModule.radius = radius;
            }
            //修改總體大小
            private void SetMainSize(ParticleSystem particleSystem, float size) {
                  var mainModule = particleSystem.main;
                  mainModule.startSize = size;
            }
      }
}
