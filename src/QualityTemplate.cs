/*
 * A serializable bundle of quality settings that can be edited in the Unity inspector. Space
 * attributes group the fields into sections.
 */
using UnityEngine;

[System.Serializable]
public class QualityTemplate 
{
    /// <summary>
    /// Range attributes only bound the inspector sliders. Values assigned from code are not
    /// clamped.
    /// </summary>
    [Range(0 ,10),Space(15)]
    public byte PixelLightCount;

    [Range(0, 2)]
    public byte ShadowStaticObjects;

    [Range(0, 50)]
    public byte ShadowDistance;

    public ShadowResolution ShadowRes;

    public AnisotropicFiltering AnisotropicFilter;

    [Range(0, 3),Space(15)]
    public byte PostFXLimit;

    [Range(0, 4)]
    public byte ParticleVFXLimit;

    [Range(0, 4)]

    public byte FlockLimit;

    [Range(0, 1)]
    public byte ReflectionProbesRealtime;

    [Range(0, 1)]
    public byte DecalSupport;

    [Range(0, 1)]
    public byte LightPassSupport;

    /// <summary>
    /// LodBias is the only fractional setting, adjustable from 0 to 1.
    /// </summary>
    [Range(0, 1), Space(15)]
    public float LodBias;

    [Range(0, 2)]
    public byte CharacterLod;

    [Range(0, 3)]
    public byte PlantsLimit;

    /// <summary>
    /// Defaults to the zero vector.
    /// </summary>
    public Vector2 OverrideScreenResolution = Vector2.zero;
    public TargetFrameRate TargetFrameRateMenu = TargetFrameRate.FPS30;
    public TargetFrameRate TargetFrameRateBattle = TargetFrameRate.FPS30;

    /// <summary>
    /// Defaults to 1, the bottom of its 1 to 4 range.
    /// </summary>
    [Range(1, 4)]
    public byte TextureLimit = 1;

    [Space(15)]
    public ShadersQualityLOD ShadersQuality = ShadersQualityLOD.LOD150;

}
