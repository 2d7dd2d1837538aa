// Stands in for UnityEngine.UI.Extensions.UIPolygon: a polygon graphic holding the distance of each vertex from its
// centre (0..1), one per vertex as the scene sets them; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MaskableGraphic
    {
        public float[] VerticesDistances = new float[0];
    }
}
