/*
 * Diffusion stats are a trigger flag, a radius and angle for the spread, and a damage rate.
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
