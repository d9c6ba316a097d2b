// Stand-in for the engine's audio (AudioClip, AudioSource, AudioListener, AudioSettings, Microphone). Nothing
// is heard: a clip holds its samples, a source keeps its settings and plays on the clock (a clip
// that does not loop stops when its length has passed), passing each block of the clip's samples
// it plays through the OnAudioFilterRead of the scripts on its object, and the device's one
// microphone records silence into a clip.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels < 1 || frequency < 1 || lengthSamples < 0) throw new ArgumentException("Invalid AudioClip.Create arguments");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies samples out from the offset on, wrapping around the clip's end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (_data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int k = 0; k < data.Length; k++) data[k] = _data[(start + k) % _data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (_data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int k = 0; k < data.Length; k++) _data[(start + k) % _data.Length] = data[k];
            return true;
        }
    }

    public class AudioSource : Behaviour, IFrameTick
    {
        private bool _playing, _paused, _awoken;
        private float _startedAt, _pausedAt;
        private float _oneShotUntil = -1f;
        private float _volume = 1f;
        /// <summary>The clip's samples handed to the filters so far, and the last block they gave back.</summary>
        private long _filtered;
        private float[] _output = new float[0];
        private const int BlockSize = 1024;
        /// <summary>Each script class's OnAudioFilterRead (null when it has none), found once.</summary>
        private static readonly ConcurrentDictionary<Type, MethodInfo> FilterReads = new ConcurrentDictionary<Type, MethodInfo>();

        public AudioClip clip { get; set; }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private static float Now { get { return Time.unscaledTime; } }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (Now <= _oneShotUntil) return true;
                if (!_playing || _paused || clip == null) return false;
                return loop || Now - _startedAt <= clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-3f);
            }
        }

        /// <summary>Plays from the start, or goes on from where Pause left it.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (_paused) { _paused = false; _startedAt += Now - _pausedAt; return; }
            _playing = true;
            _startedAt = Now;
            _filtered = 0;
        }

        public void Stop() { _playing = _paused = false; _oneShotUntil = -1f; }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _paused = true;
            _pausedAt = Now;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShotUntil = Mathf.Max(_oneShotUntil, Now + clip.length);
        }

        /// <summary>The last samples of the channel that the source played, after its filters.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            int channels = clip == null ? 1 : clip.channels, frames = _output.Length / channels;
            for (int i = 0; i < samples.Length; i++)
            {
                int frame = frames - samples.Length + i;
                samples[i] = frame >= 0 ? _output[frame * channels + channel] : 0f;
            }
        }

        void IFrameTick.FrameTick()
        {
            if (!_awoken)
            {
                _awoken = true;
                if (playOnAwake && clip != null && !_playing) Play();
            }
            if (_playing && isPlaying) Filter();
        }

        /// <summary>Hands the clip's samples that have played since the last frame, a block of
        /// BlockSize frames (in the clip's channels) at a time, to the OnAudioFilterRead of each
        /// enabled script on this object, in their order, as the audio thread does.</summary>
        private void Filter()
        {
            long played = (long)((Now - _startedAt) * clip.frequency * Mathf.Abs(pitch));
            for (; _filtered + BlockSize <= played; _filtered += BlockSize)
            {
                var block = new float[BlockSize * clip.channels];
                clip.GetData(block, (int)(_filtered % clip.samples));
                foreach (var script in GetComponents<MonoBehaviour>())
                {
                    var read = FilterReads.GetOrAdd(script.GetType(), t => t.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(float[]), typeof(int) }, null));
                    if (read == null || !script.isActiveAndEnabled) continue;
                    try { read.Invoke(script, new object[] { block, clip.channels }); }
                    catch (TargetInvocationException e) { Engine.ReportException(e.InnerException ?? e); }
                }
                _output = block;
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        private static float _volume = 1f;

        static AudioListener() { Engine.ResetHook += () => _volume = 1f; }

        /// <summary>The master volume of everything heard.</summary>
        public static float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
    }

    public static class AudioSettings
    {
        /// <summary>The rate the device mixes its output at.</summary>
        public static int outputSampleRate { get { return 48000; } }
    }

    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip Clip;
            public float Start;
            public bool Loop;
        }

        private static readonly Dictionary<string, Recording> Recordings = new Dictionary<string, Recording>();

        static Microphone() { Engine.ResetHook += Recordings.Clear; }

        public static string[] devices { get { return AndroidDevice.Microphones.ToArray(); } }

        private static string Name(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return AndroidDevice.Microphones.Count > 0 ? AndroidDevice.Microphones[0] : null;
            return AndroidDevice.Microphones.Contains(deviceName) ? deviceName : null;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var name = Name(deviceName);
            if (name == null) { Debug.LogError("Starting Microphone failed. Unknown device: " + deviceName); return null; }
            if (lengthSec <= 0 || frequency <= 0) { Debug.LogError("Length of recording must be greater than zero seconds and frequency positive"); return null; }
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            Recordings[name] = new Recording { Clip = clip, Start = Time.unscaledTime, Loop = loop };
            return clip;
        }

        public static void End(string deviceName)
        {
            var name = Name(deviceName);
            if (name != null) Recordings.Remove(name);
        }

        public static bool IsRecording(string deviceName)
        {
            var r = Find(deviceName);
            return r != null && (r.Loop || Time.unscaledTime - r.Start < r.Clip.length);
        }

        /// <summary>The sample the recording has reached in its clip.</summary>
        public static int GetPosition(string deviceName)
        {
            var r = Find(deviceName);
            if (r == null) return 0;
            long reached = (long)((Time.unscaledTime - r.Start) * r.Clip.frequency);
            return (int)(r.Loop ? reached % r.Clip.samples : Math.Min(reached, r.Clip.samples));
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            bool known = Name(deviceName) != null;
            minFreq = known ? AndroidDevice.MicrophoneMinFrequency : 0;
            maxFreq = known ? AndroidDevice.MicrophoneMaxFrequency : 0;
        }

        private static Recording Find(string deviceName)
        {
            var name = Name(deviceName);
            Recording r;
            return name != null && Recordings.TryGetValue(name, out r) ? r : null;
        }
    }
}
