using UnityEngine;

namespace EvmeTra.UI.Game.Common.KillFeed
{
    /// <summary>
    /// One kill-feed line. m_GunID picks the layout: 777 and 888 are free-text lines (m_HowKill is
    /// the text), 999 a suicide, anything else a kill with the weapon named by m_HowKill.
    /// </summary>
    public class KillFeedDesc
    {
        public string m_Killer = string.Empty;
        public string m_Killed = string.Empty;
        public string m_HowKill = string.Empty;
        public Color m_KillerColor = Color.white;
        public Color m_KilledColor = Color.white;
        public int m_GunID;

        /// <summary>
        /// Age of the line on screen, from 0 (just shown) to 1 (gone); it sets the line's fade.
        /// </summary>
        public float Progress;
    }
}
