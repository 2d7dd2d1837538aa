/*
 * Puts an NPC into its dead state. On entry it marks the character dead, hides the status bar,
 * stops targeting and moves it to the transition layer. It then plays the death animation, drops
 * items and spawns a blood spray mirrored to the way the character faces.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class NpcDeathState : State
    {
        private readonly NpcCharacter _character;

        public NpcDeathState(NpcCharacter character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            _character.Character.IsDead = true;
            _character.Character.CharacterUI.ShowStatusBar(false);
            _character.Character.Entity.CanTargeted = false;
            _character.gameObject.layer = LayersConfig.Transition;
            _character.Character.Animation.TriggerDie();
            _character.DropItem();
            var vfx = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodSprayEffect, _character.Character.Animation.transform.position);
            vfx.SetActive(true);
            var particle = vfx.GetComponent<ParticleSystem>();
            // Only the sign of RootScaleX matters: a positive scale gives 1 and zero or negative
            // gives -1, which flips the spray's x scale to the facing side.
            var rootScaleX = _character.Character.Animation.RootScaleX > 0f ? 1f : -1f;
            var particleScale = particle.transform.localScale;
            particleScale.x = 1f * rootScaleX;
            particle.transform.localScale = particleScale;
            particle.Play();
        }
    }
}
