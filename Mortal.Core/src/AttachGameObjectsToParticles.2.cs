/*
 * Keeps one prefab instance per live particle and moves each instance to its particle's position
 * every LateUpdate. The particle buffer is sized once in Start, and instances are created as
 * needed but never destroyed, only hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    [RequireComponent(typeof(ParticleSystem))]
    public class AttachGameObjectsToParticles : MonoBehaviour
    {
        public GameObject m_Prefab;
        ParticleSystem m_ParticleSystem;
        ParticleSystem.Particle[] m_Particles;
        List<GameObject> m_Instances = new List<GameObject>();

        void Start()
        {
            m_ParticleSystem = GetComponent<ParticleSystem>();
            m_Particles = new ParticleSystem.Particle[m_ParticleSystem.main.maxParticles];
        }

        void LateUpdate()
        {
            int particleCount = m_ParticleSystem.GetParticles(m_Particles);
            // Instances are parented to the particle system's transform, so in local simulation
            // space the particle position can be written straight into localPosition.
            while (m_Instances.Count < particleCount)
                m_Instances.Add(GameObject.Instantiate(m_Prefab, m_ParticleSystem.transform));
            bool worldSpace = (m_ParticleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World);
            for (int i = 0; i < m_Instances.Count; i++)
            {
                if (i < particleCount)
                {
                    if (worldSpace)
                        m_Instances[i].transform.position = m_Particles[i].position;
                    else
                        m_Instances[i].transform.localPosition = m_Particles[i].position;
                    m_Instances[i].SetActive(true);
                }
                else
                {
                    // Example: with 5 instances and 3 live particles, instances 3 and 4 are hidden
                    // and kept for reuse.
                    m_Instances[i].SetActive(false);
                }
            }
        }
    }
}
