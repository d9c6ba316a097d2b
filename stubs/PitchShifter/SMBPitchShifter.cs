// Stand-in for the smbPitchShift C# port (SMBPitchShifter), written anew as a delay-line pitch
// shifter rather than a phase vocoder: two read heads, half a window apart, sweep through a
// window of the recent input at the pitch ratio's speed, each fading in and out (sin²) as it
// wraps, so that their fades always sum to one. It keeps its state between calls, so a stream
// shifts smoothly block after block.
using System;

public class SMBPitchShifter
{
    private float[] _line = new float[0];
    private float[] _delays = new float[0];
    private int _write, _window;

    /// <summary>Shifts the first sampleCount samples in place by the ratio (2 = an octave up).
    /// windowSize is the window in samples. The overlap and the sample rate are not needed by
    /// this method.</summary>
    public void PitchShift(float pitchShift, long sampleCount, long windowSize, long overlap, float sampleRate, float[] samples)
    {
        int window = (int)Math.Max(16, Math.Min(windowSize, 1 << 16));
        if (window != _window) Restart(window);
        int count = (int)Math.Min(sampleCount, samples.Length);
        // A head whose delay changes by (1 - ratio) each sample reads the input at ratio times
        // the speed it is written.
        float step = 1f - pitchShift;
        for (int i = 0; i < count; i++)
        {
            _line[_write] = samples[i];
            float sum = 0f;
            for (int h = 0; h < _delays.Length; h++)
            {
                float delay = _delays[h];
                float fade = (float)Math.Sin(Math.PI * delay / window);
                sum += fade * fade * Read(_write - delay);
                delay += step;
                _delays[h] = delay - window * (float)Math.Floor(delay / window);
            }
            samples[i] = sum;
            _write = (_write + 1) % _line.Length;
        }
    }

    private void Restart(int window)
    {
        _window = window;
        _line = new float[window + 2];
        _write = 0;
        _delays = new[] { 0f, window / 2f };
    }

    /// <summary>The delay line at a fractional position, linearly interpolated.</summary>
    private float Read(float position)
    {
        int n = _line.Length;
        int i0 = (int)Math.Floor(position);
        float frac = position - i0;
        i0 = ((i0 % n) + n) % n;
        return _line[i0] + (_line[(i0 + 1) % n] - _line[i0]) * frac;
    }
}
