// Stand-in for UnityEngine's quality and scene render settings: QualitySettings, RenderSettings,
// Graphics and their enums. Nothing is rendered; each keeps what the code sets, from Unity's
// defaults, until the engine resets.
using UnityEngine.Rendering;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static QualitySettings()
        {
            Defaults();
            Engine.ResetHook += Defaults;
        }

        /// <summary>
        /// These are fixed values, while Unity takes them from the project's active quality level.
        /// </summary>
        private static void Defaults()
        {
            anisotropicFiltering = AnisotropicFiltering.Enable;
            lodBias = 1f;
            masterTextureLimit = 0;
            pixelLightCount = 1;
            shadowDistance = 40f;
            shadowResolution = ShadowResolution.Medium;
            shadows = ShadowQuality.All;
        }

        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static float lodBias { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int pixelLightCount { get; set; }
        public static float shadowDistance { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static ShadowQuality shadows { get; set; }
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            Defaults();
            Engine.ResetHook += Defaults;
        }

        private static void Defaults()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f);
            fogDensity = 0.01f;
            ambientMode = AmbientMode.Skybox;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f);
        }

        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unity picks the tier from the hardware, but here it is always Tier1 after a reset.
        /// </summary>
        static Graphics() { Engine.ResetHook += () => activeTier = GraphicsTier.Tier1; }

        public static GraphicsTier activeTier { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's AmbientMode also has Flat and Custom, which are absent here.
    /// </summary>
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1
    }

    public enum GraphicsTier
    {
        Tier1 = 0
    }
}
