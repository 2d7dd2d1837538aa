// Stands in for the render pipeline components the code names: UnityEngine.Rendering.Volume (a post-processing volume,
// held by reference only) and UnityEngine.Experimental.Rendering.Universal.Light2D (its color and intensity). Nothing is
// drawn.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
