/*
 * Concrete pool of CallbackParticleSystem components that reuses GenericObjectPool's queue and
 * instantiation unchanged.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class CallbackParticleSystemPool : GenericObjectPool<CallbackParticleSystem>
    {
    }
}
