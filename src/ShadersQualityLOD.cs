/// <summary>
/// Shader level of detail of a quality template; the value is the shader LOD itself
/// (Shader.globalMaximumLOD), so the code compares and applies it as a number.
/// </summary>
public enum ShadersQualityLOD
{
    LOD150 = 150
}
