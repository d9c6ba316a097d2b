/*
 * Fills one friend row in a list, first with placeholders and then with data fetched for that
 * friend. UpdateView with an id and a name stores the id and resets the row to Waiting.
 * RequestData marks the row Loading and asks the store for the player's info. The store's shared
 * event delivers replies for every player, and the row keeps only those for its id. A reply then
 * requests the online status, fills in the level, killsign and league, and marks the row Loaded.
 * Both subscriptions exist only between OnEnable and OnDisable.
 */
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using UnityEngine.UI;

public class SocialFriendItem : MonoBehaviour
{
    [SerializeField]
    private Text nickNameText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private GameObject onlineStatus;
    [SerializeField]
    private GameObject offlineStatus;


    [SerializeField]
    private Image killsignIcon;

    [Header("Current League")]
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Text leagueName;
    [SerializeField]
    private Text ratingText;

    /// <summary>
    /// Progression of a row: None until UpdateView, Waiting after it, Loading after RequestData,
    /// Loaded when matching data arrives.
    /// </summary>
    public enum Status
    {
        None,
        Waiting,
        Loading,
        Loaded
    }

    public Status CurrentStatus;

    /// <summary>
    /// Empty until UpdateView; while empty, both event handlers ignore every event.
    /// </summary>
    private string PlayFabId = string.Empty;

    private void OnEnable()
    {
        PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded += OnAnotherUserDataLoaded;
        PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus += OnUpdateUserOnlineStatus;
    }

    /// <summary>
    /// Handlers are removed only while PlayFabManager is still alive.
    /// </summary>
    private void OnDisable()
    {
        if (PlayFabManager.IsAlive)
        {
            PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded -= OnAnotherUserDataLoaded;
            PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus -= OnUpdateUserOnlineStatus;
        }
    }

    private void OnUpdateUserOnlineStatus(string playFabId, PlayFabLogin.UserOnlineStatusInfo info)
    {
        if (!string.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId)
        {
            UpdateOnlineStatus(info.isOnline);
        }
    }

    private void OnAnotherUserDataLoaded(string playFabId, AnotherPlayerInfo info)
    {
        if (info != null && !string.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId)
        {
            // The online status is requested only after data loads; its answer arrives through
            // OnUpdateUserOnlineStatus.
            PlayFabManager.Instance.PlayFabLogin.UserOnlineStatus(playFabId);

            CurrentStatus = Status.Loaded;

            UpdateView(info);
        }
    }

    /// <summary>
    /// Returns false and sends nothing when no id is set. The reply reaches this row only while it
    /// is enabled.
    /// </summary>
    public bool RequestData()
    {
        if (!string.IsNullOrEmpty(PlayFabId))
        {
            CurrentStatus = Status.Loading;
            PlayFabManager.Instance.PlayFabStore.GetAnotherPlayerInfo(PlayFabId, false);
            return true;
        }
        return false;
    }

    private void UpdateLeague(long rating)
    {
        LeagueData league = PlayFabManager.Instance.TryGetLeague(rating);
        if (league != null)
        {
            ratingText.text = rating.ToString();
            if (leagueName != null)
            {
                // Unlike the profile popup, the league name is written as uppercase text, for
                // example "Gold" becomes "GOLD".
                leagueName.text = league.Name.ToUpper();
            }
            
            iconImage.color = bl_ColorHelper.HexToColor(league.Color);
        }
    }

    public void OnItemClick()
    {
        Debug.Log("TODO SocialFriendItem.OnItemClick()");
    }

    /// <summary>
    /// The level is shown with two digits, for example 7 becomes "07".
    /// </summary>
    private void UpdateView(AnotherPlayerInfo info)
    {
        levelText.text = info.CurrentLevel.ToString("D2");
        if (!string.IsNullOrEmpty(info.KillSign))
        {
            Sprite icon = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + info.KillSign);
            if (icon != null)
            {
                killsignIcon.sprite = icon;
                if (!string.IsNullOrEmpty(info.KillSignColor))
                {
                    killsignIcon.color = bl_ColorHelper.HexToColor(info.KillSignColor);
                }
            }
        }
        UpdateLeague(info.Rating);
    }

    private void UpdateOnlineStatus(bool online)
    {
        onlineStatus.SetActive(online);
        offlineStatus.SetActive(!online);
    }

    /// <summary>
    /// Resets the row for a new player: "--" as the level, offline, and the league for rating 0 if
    /// one exists.
    /// </summary>
    public void UpdateView(string playFabId, string name)
    {
        PlayFabId = playFabId;
        CurrentStatus = Status.Waiting;
        nickNameText.text = name;
        levelText.text = "--";
        UpdateOnlineStatus(false);
        UpdateLeague(0);
    }
}
