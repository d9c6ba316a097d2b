/*
 * Keeps a newest-first list of kill-feed lines, capped at the number of MessageItem slots, and
 * renders it onto those slots. Lines arrive through the OnKillFeed event while the component is
 * enabled. Each line ages over lineTime seconds with a fade in and out, and is dropped when its
 * progress reaches 1. Every list change repaints all slots, clearing unused ones with Reset, and a
 * new line restarts a short vertical slide of the whole feed.
 */
using EvmeTra.Game;
using UnityEngine;

namespace EvmeTra.UI.Game.Common.KillFeed
{
    public class KillFeedController : MonoBehaviour
    {
        [SerializeField]
        MessageItem[] _messageItems;

        RectTransform rectTransform;

        /// <summary>
        /// PositiveInfinity marks the resting Y as not yet captured; OriginalY reads it once from
        /// the RectTransform.
        /// </summary>
        float originalY = float.PositiveInfinity;

        float itemHeight = 72;

        /// <summary>Seconds a line stays in the feed.</summary>
        [SerializeField]
        float lineTime = 5f;
        readonly System.Collections.Generic.List<KillFeedDesc> lines = new System.Collections.Generic.List<KillFeedDesc>();
        /// <summary>
        /// Slide progress from 0 to 1, where 1 means the feed is at rest.
        /// </summary>
        float slide = 1f;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        float OriginalY
        {
            get
            {
                if(originalY == float.PositiveInfinity)
                {
                    originalY = rectTransform.anchoredPosition.y;
                }
                return originalY;
            }
        }

        private void OnEnable()
        {
            // Putting the feed back at its resting Y cancels any slide left unfinished when it was
            // disabled.
            Vector2 pos = rectTransform.anchoredPosition;
            pos.y = OriginalY;
            rectTransform.anchoredPosition = pos;
            bl_EventHandler.OnKillFeed += OnKillFeed;
        }

        private void OnDisable()
        {
            bl_EventHandler.OnKillFeed -= OnKillFeed;
        }

        /// <summary>
        /// A kill, suicide or join/leave line goes on top of the feed, its names coloured: the local
        /// player white, a teammate blue, an enemy red. Join and leave lines carry their text as a
        /// localization key.
        /// </summary>
        void OnKillFeed(string killer, string killed, string howKill, string team, int gunID, int weaponLevel, bool headShot)
        {
            string myTeam = PhotonNetwork.player.CustomProperties["Team"] as string;
            var line = new KillFeedDesc { m_Killer = killer, m_Killed = killed, m_HowKill = howKill, m_GunID = gunID };
            // A killer on the local player's team counts as a teammate only when that team is not
            // Team.All.
            line.m_KillerColor = killer == PhotonNetwork.player.NickName ? ColorKeys.MineColor : team == myTeam && team != Team.All.ToString() ? ColorKeys.MyTeamColor : ColorKeys.OtherTeamColor;
            line.m_KilledColor = killed == PhotonNetwork.player.NickName ? ColorKeys.MineColor : ColorKeys.OtherTeamColor;
            if (gunID == 777 || gunID == 888)
            {
                line.m_HowKill = CytaVan.Core.Localization.Instance.GetValueByKey(howKill, howKill);
            }
            lines.Insert(0, line);
            // When the list outgrows the slots, the oldest line at the end is dropped, so Count
            // never exceeds _messageItems.Length.
            if (lines.Count > _messageItems.Length)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            slide = 0f;
            UpdateKillFeed(lines);
        }

        /// <summary>Lines age, fade and leave; the feed slides down by a row when one comes.</summary>
        void Update()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // With the default lineTime of 5, a line is removed five seconds after it arrives.
                lines[i].Progress += Time.deltaTime / lineTime;
                UpdateAlpha(i, lines[i]);
            }
            if (lines.RemoveAll(l => l.Progress >= 1f) > 0)
            {
                UpdateKillFeed(lines);
            }
            if (slide < 1f)
            {
                // Rising at 4 per second, the slide completes in 0.25 s.
                slide = Mathf.Min(1f, slide + Time.deltaTime * 4f);
                Animate(slide);
            }
        }

        public void UpdateAlpha(int i, KillFeedDesc killFeed)
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            if (i < _messageItems.Length)
            {
                // Fades in over the first 7.5% of a line's life and out over the last 25%: at
                // progress 0.0375 alpha is 0.5, and at 0.875 it is 1 - 0.125/0.25 = 0.5.
                float alpha = killFeed.Progress;
                if (alpha > 0.75f)
                    alpha = 1.0f - ((alpha - 0.75f) / 0.25f);
                else
                    alpha = Mathf.Clamp01((alpha / 0.75f) * 10f);
                _messageItems[i].Alpha = alpha;
            }
        }

        public void Animate(float t)
        {
            // Fetched here in case Awake has not run yet.
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            Vector2 pos = rectTransform.anchoredPosition;
            // At t = 0 the feed sits itemHeight (72) above its rest position, and it moves back
            // down as t nears 1.
            pos.y = OriginalY + (1.0f - t) * itemHeight;
            rectTransform.anchoredPosition = pos;
        }

        public void UpdateKillFeed(object data)
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            // Any argument that is not a List<KillFeedDesc> is ignored.
            if(data is System.Collections.Generic.List<KillFeedDesc>)
            {
                
                System.Collections.Generic.List<KillFeedDesc> list = data as System.Collections.Generic.List<KillFeedDesc>;
                for (int i = 0; i < _messageItems.Length; ++i)
                {
                    if(i < list.Count)
                    {
                        // Gun IDs 777 and 888 use the other-message layout, 999 uses the suicide
                        // layout, and anything else uses the kill layout.
                        if (list[i].m_GunID == 777 || list[i].m_GunID == 888)// special
                        {
                            _messageItems[i].FillOtherMessage(list[i]);
                        }
                        else if (list[i].m_GunID == 999)// suicide
                        {
                            _messageItems[i].FillSuicideMessage(list[i]);
                        }
                        else
                        {
                            _messageItems[i].FillKillMessage(list[i]);
                        }
                    }
                    else
                    {
                        // Slots beyond the list are hidden and their alpha restored to 1.
                        _messageItems[i].Reset();
                    }
                }
            }
        }
    }
}
