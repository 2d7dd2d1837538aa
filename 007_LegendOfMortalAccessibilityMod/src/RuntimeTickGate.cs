/*
 * Lets work run at most once per frame number, so repeated calls in the same frame do nothing
 * after the first one; any different frame number runs, even a lower one.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RuntimeTickGate
    {
        private int _lastFrame = -1;

        public bool ShouldRun(int frame)
        {
            if (frame == _lastFrame)
            {
                return false;
            }
            _lastFrame = frame;
            return true;
        }

        public void Reset()
        {
            _lastFrame = -1;
        }
    }
}
