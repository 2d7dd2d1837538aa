/*
 * Jumps straight into mission S0002. It sets a fixed game time, resets the action count and sets
 * the mission key, all before loading the free scene.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TestMissionPanel : MonoBehaviour
    {
        public void S0002()
        {
            PlayerStatManagerData.Instance.SetGameTime(1, 5, MonthStageType.中旬);
            PlayerStatManagerData.Instance.ResetActionCount();
            MissionManagerData.Instance.SetKey("S0002", "S0002_00");
            SceneController.Instance.LoadFree();
        }
    }

}
