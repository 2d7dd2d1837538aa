/*
 * Diffusion stats: a trigger flag, plus radius, angle and damage rate as floats.
 */
namespace Mortal.Battle
{
    public interface IDiffusionEffectStat
    {
        bool IsTriggerDiffusion { get; }
        float DiffusionRadius { get; }
        float DiffusionAngle { get; }
        float DiffusionDamageRate { get; }
    }
}
