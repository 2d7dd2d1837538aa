/*
 * Pool of DisplayPoint objects; all members come from GenericObjectPool.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Pinball {
    public class DisplayPointPool : GenericObjectPool<DisplayPoint>
    { }
}
