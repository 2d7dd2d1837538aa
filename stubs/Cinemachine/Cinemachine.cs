// Stands in for Cinemachine: virtual cameras (priority, follow target, lens, pipeline components holding their
// settings) and brains, registered with CinemachineCore while enabled; a brain's live camera is the enabled virtual
// camera of highest priority. The settings are held, not rendered: there is no renderer here.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera { }

    public struct LensSettings
    {
        public float OrthographicSize;

        // Width over height of the screen the brain renders to.
        public float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
    }

    public class NoiseSettings : ScriptableObject { }

    public sealed class CinemachineCore
    {
        static CinemachineCore instance;
        internal readonly List<CinemachineBrain> brains = new List<CinemachineBrain>();
        internal readonly List<CinemachineVirtualCameraBase> cameras = new List<CinemachineVirtualCameraBase>();

        static CinemachineCore()
        {
            HostLoop.Resetting += () => instance = null;
        }

        public static CinemachineCore Instance => instance ?? (instance = new CinemachineCore());

        public int BrainCount => brains.Count;

        public CinemachineBrain GetActiveBrain(int index) => brains[index];
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public Camera OutputCamera => GetComponent<Camera>();

        // Highest priority wins; among equals, the camera enabled last.
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase live = null;
                foreach (var cam in CinemachineCore.Instance.cameras)
                    if (cam != null && (live == null || cam.Priority >= live.Priority)) live = cam;
                return live;
            }
        }

        protected virtual void OnEnable() => CinemachineCore.Instance.brains.Add(this);
        protected virtual void OnDisable() => CinemachineCore.Instance.brains.Remove(this);
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int Priority { get; set; } = 10;

        protected virtual void OnEnable() => CinemachineCore.Instance.cameras.Add(this);
        protected virtual void OnDisable() => CinemachineCore.Instance.cameras.Remove(this);
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens;

        public Transform Follow { get; set; }

        // The pipeline components sit on the camera's own object, one of each kind.
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T existing = GetComponent<T>();
            return existing != null ? existing : gameObject.AddComponent<T>();
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance;
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;
        public float m_DeadZoneWidth;
        public float m_DeadZoneHeight;
        public float m_SoftZoneWidth;
        public float m_SoftZoneHeight;
        public float m_XDamping;
        public float m_YDamping;
        public float m_ZDamping;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }
}
