/*
 * Shows or hides two arrow objects for a ScrollRect according to whether more content lies beyond
 * each end. OnEnable scrolls back to the start and refreshes the arrows. OnScrollChanged
 * recomputes both arrows from the given ScrollRect, so it can be called on every scroll change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Common
{
    public class ScrollArrows : MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject arrow1;
        [SerializeField] private GameObject arrow2;
        [SerializeField] private bool horizontal;
        [SerializeField] private int visibleElements = 5;

        void OnEnable()
        {
            if (horizontal)
            {
                // In Unity's normalized positions, horizontal 0 is the left end and vertical 1 is
                // the top, so both branches reset to the start.
                scrollRect.horizontalNormalizedPosition = 0;
            }
            else
            {
                scrollRect.verticalNormalizedPosition = 1;
            }
            OnScrollChanged(scrollRect);
        }

        public void OnScrollChanged(ScrollRect scroll)
        {
            if(arrow1 != null && arrow2 != null)
            {
                // Fewer children than visibleElements hides both arrows. With the default of 5,
                // four children hide them and five show them.
                if (scroll.content.childCount < visibleElements)
                {
                    arrow1.SetActive(false);
                    arrow2.SetActive(false);
                }
                else
                {
                    if(horizontal)
                    {
                        // arrow2 marks more content to the right and arrow1 more to the left. The
                        // 0.01 margins keep arrows from flickering at the very ends.
                        arrow2.SetActive(scroll.horizontalNormalizedPosition < 0.99f);
                        arrow1.SetActive(scroll.horizontalNormalizedPosition > 0.01f);
                    }
                    else
                    {
                        if(!horizontal)
                        {
                            // Vertically, arrow1 shows while not at the top and arrow2 while not
                            // at the bottom.
                            arrow1.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                            arrow2.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                        }
                    }
                }
            }
        }
    }
}
