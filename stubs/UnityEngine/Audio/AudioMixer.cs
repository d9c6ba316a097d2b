// Stand-in for UnityEngine.Audio (AudioMixer, AudioMixerGroup). A mixer asset is a placeholder:
// every parameter it is given is exposed and kept, and a group it is asked for is one of its
// groups, as the saved asset would have it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        internal readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return _parameters.TryGetValue(name, out value); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = _groups.Where(g => g.name.Contains(subPath ?? string.Empty)).ToArray();
            if (found.Length > 0) return found;
            var group = new AudioMixerGroup { name = subPath, _mixer = this };
            _groups.Add(group);
            return new[] { group };
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer _mixer;

        public AudioMixer audioMixer
        {
            get
            {
                if (_mixer == null)
                {
                    _mixer = new AudioMixer { name = name + " Mixer" };
                    _mixer._groups.Add(this);
                }
                return _mixer;
            }
        }
    }
}
