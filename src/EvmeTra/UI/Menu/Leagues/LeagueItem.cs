/*
 * Shows one league in the league list: UpdateView tints the active and inactive icons with the
 * league's hex colour and sets the progress scrollbar's size to the progress value. The handle's
 * first child is shown only when progress is above zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Leagues
{
    public class LeagueItem : MonoBehaviour
    {
        /// <summary>
        /// Index into LeaguesController's league table; also used there to find the item for a
        /// league.
        /// </summary>
        [SerializeField] int itemID;
        [SerializeField] Image activeIcon;
        [SerializeField] Image inactiveIcon;

        public int ItemID
        {
            get
            {
                return itemID;
            }
        }

        [SerializeField] Scrollbar ScrollbarProgress;

        /// <summary>
        /// The scrollbar is enabled only for the frame in which its size is set, then disabled
        /// again one frame later.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            scroll.enabled = true;
            scroll.size = value;
            yield return null;
            scroll.enabled = false;
        }

        public void UpdateView(string color, float progress)
        {
            Color _color = bl_ColorHelper.HexToColor(color);
            activeIcon.color = _color;
            inactiveIcon.color = _color;
            if (ScrollbarProgress != null)
            {
                if (ScrollbarProgress.handleRect != null  && ScrollbarProgress.handleRect.childCount > 0)
                {
                    ScrollbarProgress.handleRect.GetChild(0).gameObject.SetActive(progress > 0f);
                }
                StartCoroutine(UpdateProgressScrollValue(ScrollbarProgress, progress));
            }
        }
    }
}
