/*
 * Keeps one prefab instance sitting on each live particle of the attached particle system. Each
 * LateUpdate copies the particles into a buffer and grows an instance pool to match the count. It
 * then moves the active instances onto their particles and deactivates the rest. Instances are
 * never destroyed, so the pool keeps its largest size.
 */
namespace Mortal.Core
{
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(ParticleSystem))]
    public class AttachGameObjectsToParticles : MonoBehaviour
    {
        public GameObject m_Prefab;          // GameObject prefab to instantiate on each particle
        List<GameObject> m_Instances = new List<GameObject>();

        ParticleSystem m_ParticleSystem;
        ParticleSystem.Particle[] m_Particles;

        void Start()
        {
            this.m_ParticleSystem = this.GetComponent<ParticleSystem>();
            // The buffer is sized to maxParticles once at Start, and GetParticles fills at most
            // that many.
            this.m_Particles = new ParticleSystem.Particle[this.m_ParticleSystem.main.maxParticles];
        }

        void LateUpdate()
        {
            var count = this.m_ParticleSystem.GetParticles(this.m_Particles);

            // The pool only grows. With 5 particles and then 3, instances 3 and 4 are kept but
            // deactivated below.
            while (this.m_Instances.Count < count)
                this.m_Instances.Add(GameObject.Instantiate(this.m_Prefab, this.m_ParticleSystem.transform));

            // Particle positions are world or local depending on simulation space, so the matching
            // transform property is written.
            bool worldSpace = this.m_ParticleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World;
            for (int i = 0; i < this.m_Instances.Count; i++)
            {

                if (i < count)
                {
                    if (worldSpace)
                        this.m_Instances[i].transform.position = this.m_Particles[i].position;
                    else
                        this.m_Instances[i].transform.localPosition = this.m_Particles[i].position;
                    this.m_Instances[i].SetActive(true);
                }
                else
                {
                    this.m_Instances[i].SetActive(false);
                }
            }
        }

    }
}   // namespace Mortal.Core
