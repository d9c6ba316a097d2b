/*
 * Renders one kill-feed slot in one of three layouts: kill, suicide or free text. Each layout is a
 * serializable group of UI references with its own parent object. Each Fill method shows its
 * layout's parent and hides the other two, then writes names, colours and text from a
 * KillFeedDesc; Reset hides all three. Opacity goes through an optional CanvasGroup, and a
 * background Image on the same GameObject is shown with any filled layout; both are looked up in
 * Awake.
 */
using EvmeTra.Game;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.Common.KillFeed
{
    public class MessageItem : MonoBehaviour
    {
        [System.Serializable]
        public class KillMessage
        {
            public GameObject parent;
            public Text killer;
            public Text victim;
            public Image weapon;


        }

        [System.Serializable]
        public class SuicideMessage
        {
            public GameObject parent;
            public Text killer;
            public Text message;
        }

        [System.Serializable]
        public class OtherMessage
        {
            public GameObject parent;
            public Text message;
        }
      
        [SerializeField]
        KillMessage _killMessage;
        [SerializeField]
        OtherMessage _otherMessage;
        [SerializeField]
        SuicideMessage _suicideMessage;

        CanvasGroup canvasGroup;
        Image bgImage;

        /// <summary>
        /// Placed after '#' in a rich-text color tag around the how-kill text, so it must be a hex
        /// colour string.
        /// </summary>
        [SerializeField] string textColor = "FFFFFF7F";

        public void Reset()
        {
            _otherMessage.parent.SetActive(false);
            _killMessage.parent.SetActive(false);
            _suicideMessage.parent.SetActive(false);
            if (bgImage != null)
                bgImage.gameObject.SetActive(false);
            // Restores full opacity for the slot's next use.
            Alpha = 1;
        }

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            bgImage = GetComponent<Image>();
        }

        /// <summary>
        /// Without a CanvasGroup on this GameObject, setting Alpha has no effect.
        /// </summary>
        public float Alpha { set {
                if (canvasGroup != null)
                canvasGroup.alpha = value;
            } }

        public void FillKillMessage(KillFeedDesc desc)
        {
            _suicideMessage.parent.SetActive(false);
            _otherMessage.parent.SetActive(false);
            _killMessage.parent.SetActive(true);
            _killMessage.killer.text = desc.m_Killer;
            _killMessage.killer.color = desc.m_KillerColor;
            Sprite icon = WeaponFactory.GetPreviewGunSprite(desc.m_HowKill);
            // When no sprite is found, the weapon image keeps whatever sprite and colour it had
            // before.
            if (icon != null)
            {
                _killMessage.weapon.sprite = icon;
                _killMessage.weapon.color = Color.white;
            }
            // An empty victim name shows the killer's name in the victim label.
            _killMessage.victim.text = string.IsNullOrEmpty(desc.m_Killed) ? desc.m_Killer : desc.m_Killed;
            _killMessage.victim.color = desc.m_KilledColor;
            if (bgImage != null)
                bgImage.gameObject.SetActive(true);
        }

        public void FillOtherMessage(KillFeedDesc desc)
        {

            _suicideMessage.parent.SetActive(false);
            _killMessage.parent.SetActive(false);
            _otherMessage.parent.SetActive(true);
            _otherMessage.message.color = desc.m_KillerColor;
            string cololrkilled = bl_ColorHelper.ColorToHex(desc.m_KilledColor);
            // Example: killer P1, howKill H and killed P2 give "P1 <color=#FFFFFF7F>H</color>
            // <color=#hex>P2</color>", with the killer part taking the label's own colour.
            _otherMessage.message.text = desc.m_Killer       +  " <color=#"+ textColor+">" + desc.m_HowKill + "</color>" + " <color=#"+ cololrkilled + ">" + desc.m_Killed + "</color>";
            if (bgImage != null)
                bgImage.gameObject.SetActive(true);
        }
        public void FillSuicideMessage(KillFeedDesc desc)
        {
            _suicideMessage.parent.SetActive(true);
            _killMessage.parent.SetActive(false);
            _otherMessage.parent.SetActive(false);
            _suicideMessage.killer.color = desc.m_KillerColor;
            _suicideMessage.killer.text = desc.m_Killer;
            _suicideMessage.message.text = desc.m_HowKill;
            if (bgImage != null)
                bgImage.gameObject.SetActive(true);

        }
    }
}
