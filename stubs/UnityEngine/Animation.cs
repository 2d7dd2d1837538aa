// Stands in for Unity's animation types (Animator, RuntimeAnimatorController, AnimationClip, AnimationEvent,
// AnimatorStateInfo, AnimatorClipInfo, AnimationCurve). Nothing is animated: the Animator's states are the clips of its
// controller, named as the clips are, and playing a state or setting a parameter changes nothing the callers read back.
// AnimationCurve evaluates its keys (cubic).
using System;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class AnimationClip : Object
    {
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public AnimatorStateInfo animatorStateInfo { get; }
        public AnimatorClipInfo animatorClipInfo { get; }
    }

    public struct AnimatorStateInfo
    {
        public float speed { get; }
        public float speedMultiplier { get; }
    }
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; }
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // A stable hash of the name (FNV-1a), the same for the same text in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
        public bool HasState(int layerIndex, int stateID)
            => runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Any(c => c != null && StringToHash(c.name) == stateID);
        public void Play(string stateName) { }
        public void Play(int stateNameHash) { }
        public void Play(int stateNameHash, int layer, float normalizedTime) { }

        public void SetFloat(int id, float value) { }
        public void SetInteger(int id, int value) { }
        public void SetTrigger(string name) { }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        // Cubic Hermite between neighbouring keys, clamped to the first and last key.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}
