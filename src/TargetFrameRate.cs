/// <summary>
/// Frame-rate cap of a quality template; the value is the frames per second.
/// </summary>
public enum TargetFrameRate
{
    FPS30 = 30
}
