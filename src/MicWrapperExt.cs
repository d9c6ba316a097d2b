using UnityEngine;

/// <summary>
/// The voice recorder's audio source: the chosen microphone, recorded in a one-second loop at the
/// frequency the room menu picks for the device.
/// </summary>
public class MicWrapperExt
{
    private readonly AudioClip _clip;

    public MicWrapperExt(string device, int frequency)
    {
        _clip = Microphone.Start(device, true, 1, frequency);
    }
}
