/*
 * Player death presentation: hides the status bar, stops targeting, moves the character to the
 * transition layer, plays the death animation and spawns a blood spray mirrored to the way it
 * faces. Unlike the NPC death state it neither sets IsDead nor drops items.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerDeathState : State
    {
        private readonly Character _character;
        public PlayerDeathState(Character character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            _character.CharacterUI.ShowStatusBar(false);
            _character.Entity.CanTargeted = false;
            _character.gameObject.layer = LayersConfig.Transition;
            _character.Animation.TriggerDie();
            var vfx = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodSprayEffect, _character.Animation.transform.position);
            vfx.SetActive(true);
            var particle = vfx.GetComponent<ParticleSystem>();
            // Only the sign of RootScaleX matters: positive gives 1 and zero or negative gives -1.
            var rootScaleX = _character.Animation.RootScaleX > 0f ? 1f : -1f;
            var particleScale = particle.transform.localScale;
            particleScale.x = 1f * rootScaleX;
            particle.transform.localScale = particleScale;
            particle.Play();
        }
    }
}
