// Stands in for Wwise's AkSoundEngine: posting events returns a new playing id, and RTPC (game parameter) values are
// kept in a table, globally or per game object, so they can be read back. No sound is played.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
    static readonly Dictionary<string, float> globalValues = new Dictionary<string, float>();
    static readonly Dictionary<(string, GameObject), float> objectValues = new Dictionary<(string, GameObject), float>();
    static uint lastPlayingId;

    static AkSoundEngine()
    {
        HostLoop.Resetting += () =>
        {
            globalValues.Clear();
            objectValues.Clear();
        };
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return 0;
        return ++lastPlayingId;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value) => SetRTPCValue(in_pszRtpcName, in_value, null, 0);

    // A null game object sets the global value. The interpolation time is not played out: the target value is kept.
    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID, int in_uValueChangeDuration)
    {
        if (string.IsNullOrEmpty(in_pszRtpcName)) return AKRESULT.AK_Fail;
        if (in_gameObjectID == null) globalValues[in_pszRtpcName] = in_value;
        else objectValues[(in_pszRtpcName, in_gameObjectID)] = in_value;
        return AKRESULT.AK_Success;
    }

    // io_rValueType: 1 reads the global value, 2 the game object's value (falling back to the global one as Wwise
    // does); it is set to the kind of value found. A parameter never set reports AK_Fail and 0.
    public static AKRESULT GetRTPCValue(string in_pszRtpcName, GameObject in_gameObjectID, uint in_playingID, out float out_rValue, ref int io_rValueType)
    {
        if (io_rValueType == 2 && in_gameObjectID != null && objectValues.TryGetValue((in_pszRtpcName, in_gameObjectID), out out_rValue))
            return AKRESULT.AK_Success;
        if (in_pszRtpcName != null && globalValues.TryGetValue(in_pszRtpcName, out out_rValue))
        {
            io_rValueType = 1;
            return AKRESULT.AK_Success;
        }
        out_rValue = 0f;
        return AKRESULT.AK_Fail;
    }
}
