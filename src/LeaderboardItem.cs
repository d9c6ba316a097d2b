/*
 * One leaderboard row, also used for the fixed "me" rows. SetData fills position, name, rating and
 * league colour and marks the row Waiting. RequestData, called by the controller's timer, asks the
 * store for the other player's kill sign and level, and the store's event completes the row. Every
 * enabled row hears every such event and keeps only the one for its own id.
 */
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core;
using CytaVan.Common.Utils.Singleton;

public class LeaderboardItem : MonoBehaviour
{
    #region Enums
    /// <summary>
    /// Lifecycle: None until SetData, Waiting after it, Loading once a request is attempted, and
    /// Loaded when data arrives or the row belongs to the player.
    /// </summary>
    public enum Status { None, Waiting, Loading, Loaded }
    #endregion

    [Header("Containers")]
    [SerializeField] private GameObject Separator;
    [SerializeField] private GameObject Player;

    [Header("Info")]
    [SerializeField] private Text positionText;
    [SerializeField] private Image killsign;
    [SerializeField] private Image leagueIcon;
    [SerializeField] private Text nickName;
    [SerializeField] private Text currentLevel;
    [SerializeField] private Text rating;
    /// <summary>
    /// Set in the inspector; SetData overwrites it whenever a logged-in user is known.
    /// </summary>
    [SerializeField] private bool me = false;

	[SerializeField] private GameObject bgOther;
    [SerializeField] private GameObject bgMe;

    public Status CurrentStatus = Status.None;
    private string PlayFabId = string.Empty;

    /// <summary>
    /// Until SetData runs, the row shows only its separator.
    /// </summary>
    private void Awake()
    {
        if (Separator != null)
            Separator.SetActive(true);
        if (Player != null)
            Player.SetActive(false);
    }

    private void OnEnable()
    {
        // The subscription lasts only while the row is enabled, so a row that is disabled when its
        // data arrives misses it.
        PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded += OnAnotherUserDataLoaded;
    }


    private void OnDisable()
    {
        if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
        {
            PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded -= OnAnotherUserDataLoaded;
        }
    }

    private void OnAnotherUserDataLoaded(string playFabId, AnotherPlayerInfo info)
    {
        // Events are matched by id, and rows with no id yet ignore them all.
        if (info != null && !string.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId)
        {
            CurrentStatus = Status.Loaded;
            UpdateView(info.KillSign, info.KillSignColor, info.CurrentLevel);
        }
    }

    /// <summary>
    /// Skipped for the player's own row, whose data comes from local settings, and for rows without
    /// an id. Otherwise the status becomes Loading before the store is asked, even if the store
    /// then returns false.
    /// </summary>
    public bool RequestData()
    {
        if (!me && !string.IsNullOrEmpty(PlayFabId))
        {
            CurrentStatus = Status.Loading;
            return PlayFabManager.Instance.PlayFabStore.GetAnotherPlayerInfo(PlayFabId, true);
        }
        return false;
    }

	public bool IsMe
	{
		get
		{
			return me;
		}
	}

	public void SetData(int position, string playFabId, string name, int ratingValue)
	{
        CurrentStatus = Status.Waiting;
        PlayFabId = playFabId;
		// Positions are zero-based and shown with two digits: 0 shows as 01, 9 as 10.
		positionText.text = (position + 1).ToString("D2");
        if (PlayFabManager.Instance.PlayFabLogin != null
			&& PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo != null)
		{
            me = PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId == playFabId;
		}

		if (Separator != null)
            Separator.SetActive(false);
        if (Player != null)
            Player.SetActive(true);

        if (bgOther != null)
            bgOther.SetActive(!me);

        bgMe.SetActive(me);

        rating.text = ratingValue.ToString();

        if (leagueIcon != null)
        {
            LeagueData league = PlayFabManager.Instance.TryGetLeague(ratingValue);
            if(league != null)
            {
                if(leagueIcon != null) 
                {
                    leagueIcon.color = bl_ColorHelper.HexToColor(league.Color);
                }
            }
        }

		// The level shows a placeholder until UpdateView supplies it.
		currentLevel.text = "--";
        nickName.text = name;

        // The player's own row takes its kill sign and level from local settings at once, without
        // a store request.
        if (me)
        {
            CurrentStatus = Status.Loaded;
            PlayerSettingsData progress = PlayFabManager.Instance.PlayerSettings;
            if (progress != null)
            {
                UpdateView(progress.Progress.KillSign, progress.Progress.KillSignColor, progress.Progress.CurrentLevel);
            }
        }
    }

    /// <summary>
    /// The kill sign sprite is loaded by name from Resources, and its colour is applied only when
    /// the sprite exists and a colour is given. The level is shown with two digits, so 7 becomes
    /// 07.
    /// </summary>
    public void UpdateView(string killSign, string killSignColor, int level)
    {
        if (!string.IsNullOrEmpty(killSign))
        {
            Sprite killSignSprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + killSign);
            if (killSignSprite != null)
            {
                killsign.sprite = killSignSprite;
                if (!string.IsNullOrEmpty(killSignColor))
                {
                    killsign.color = bl_ColorHelper.HexToColor(killSignColor);
                }
            }
        }
        currentLevel.text = level.ToString("D2");
    }
}
