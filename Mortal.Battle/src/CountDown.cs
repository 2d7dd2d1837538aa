using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 倒數計時倒計時
    /// </summary>
    public class CountDown : MonoBehaviour
    {
    }
}
