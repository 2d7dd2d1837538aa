/*
 * Pools CallbackParticleSystem components; all pooling behaviour comes from the generic base.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class CallbackParticleSystemPool : GenericObjectPool<CallbackParticleSystem>
    {
    }
}
