/*
 * Fills a weapon detail screen from a weapon's settings and the player's saved state for that
 * weapon, optionally compared against a second "ready" weapon. UpdateView is the entry point: it
 * stores both settings, then UpdateHeaderView works out the lock flags and looks up the player's
 * state. Only when that state exists do UpdateParams, UpdateGeneralInfoPanel and
 * UpdateUpgradeStates run, in that order. The order matters because UpdateParams sets
 * attackRatioDiff for UpdateGeneralInfoPanel, and UpdateUpgradeStates reads whether
 * UpdateGeneralInfoPanel turned on the blueprints panel. Tournament mode replaces upgrade-based
 * stats with tournament overrides and hides most upgrade states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.Game;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
	public class CurrentWeaponInfoPanel : MonoBehaviour
	{
		[Header("Header")]
		[SerializeField] private Text itemName;
		/// <summary>
		/// Every text in this list receives the same level number.
		/// </summary>
		[SerializeField] private List<Text> upgradeLevelText;
		[Header("Upgrade States")]
		[SerializeField] private GameObject states;
		[SerializeField] private GameObject defaultState;
		[SerializeField] private GameObject trialState;
		[SerializeField] private GameObject readyState;
		[SerializeField] private GameObject inProgressState;
		[SerializeField] private GameObject lockedState;
		[Header("General Info Panels")]
		[SerializeField] private WeaponGeneralInfoLockedPanel infoLocked;
		[SerializeField] public WeaponGeneralInfoBlueprintsPanel infoBlueprints;
		[SerializeField] private WeaponGeneralInfoUpgradePanel infoUpgrade;
		[Header("Parameters")]
		[SerializeField] private CurrentWeaponParameter maxDamageParameter;
		[SerializeField] private CurrentWeaponParameter effectiveRangeParameter;
		[SerializeField] private CurrentWeaponParameter bulletsPerClipParameter;
		[SerializeField] private CurrentWeaponParameter reloadTimeParameter;
		[SerializeField] private ItemRatioView attackRatioView;
		[Space(10f)]
		[SerializeField] private Text description;
		[SerializeField] private GameObject tournamentHint;
		[SerializeField] private GameObject upArrow;
		[SerializeField] private GameObject downArrow;
		[SerializeField] private ScrollRect scrollRect;

		[SerializeField] private RarityView rarityView;
		[SerializeField] private RarityView rarityNameView;

		[Header("Skins")]
		[SerializeField] private EquipmentSkinsController skinsController;
		[SerializeField] private GameObject skinsAvailableState;
		[SerializeField] private GameObject skinsUnavailableState;
		[SerializeField] private GameObject skinsBadgeNew;

		public WeaponState CurrentState { get { return state; } }
		public GunInitSettings GunSettings { get { return sett; } }

		WeaponState state;
		GunInitSettings sett;
		/// <summary>
		/// Weapon to compare against and the player's state for it; when either is missing, the
		/// current weapon is compared with itself.
		/// </summary>
		WeaponState readySt;
		GunInitSettings readySett;
		/// <summary>
		/// Recomputed on each UpdateHeaderView call and read by the later update steps and the
		/// public properties.
		/// </summary>
		bool locked;
		bool lockedInPack;
		bool tournamentOnly;

		private void Awake()
		{
			// Falls back to the first RarityView found under this object, and expects one to exist
			// there.
			if (rarityView == null)
			{
				rarityView = GetComponentInChildren<RarityView>();
				rarityView.gameObject.SetActive(true);
			}
		}

		private void OnEnable()
		{
			if (rarityView != null)
			{
				rarityView.gameObject.SetActive(true);
			}
		}

		private void OnDisable()
		{
			// The rarity view is hidden while the panel is disabled and shown again by OnEnable.
			if (rarityView != null)
			{
				rarityView.gameObject.SetActive(false);
			}
		}

		public void OnScrollChanged(ScrollRect scroll)
		{
			if (upArrow != null && downArrow != null)
			{
				// Content shorter than one unit has nothing to scroll, so both arrows hide.
				if (scroll.content.sizeDelta.y < 1f)
				{
					upArrow.SetActive(false);
					downArrow.SetActive(false);
				}
				else
				{
					// A normalized position of 1 is the top: at 0.5 both arrows show, and at 1.0
					// only the down arrow shows.
					upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
					downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
				}
			}
		}

		/// <summary>
		/// Returns false when the player has no WeaponState for this gun, and UpdateView then skips
		/// the remaining steps.
		/// </summary>
		bool UpdateHeaderView()
		{
			// Header
			itemName.GetComponent<LocalizationTextUI>().LocalizationKey = sett.GunName;

			// upgrades / assemble state
			var playerSettings = PlayFabManager.Instance.PlayerSettings;
			locked = playerSettings.Progress.CurrentLevel < sett.LevelToUnlock;

			lockedInPack = false;
			tournamentOnly = false;
			// An unowned pack item stays locked whatever the player's level.
			if ( sett.InPack && !PlayFabManager.Instance.PlayFabStore.HasItemInInventoty( sett.ItemID ) )
			{
				locked = true;
				lockedInPack = true;
			}
			// An unowned tournament-only weapon is locked; otherwise tournament mode lifts the
			// level lock unless the pack lock applies. Example: a level 3 player with a gun
			// needing level 10 in tournament mode, not in a pack, ends unlocked.
			if ( sett.TournamentOnly && !PlayFabManager.Instance.PlayFabStore.HasItemInInventoty( sett.ItemID ) )
			{
				locked = true;
				tournamentOnly = true;	
			}
			else if ( !lockedInPack && playerSettings.Tournament.TournamentMode )
			{
				locked = false;
			}

			// ready state

			readySt = readySett == null ? null : playerSettings.Weapons.Find( (WeaponState g) => { return g.GunID == readySett.GunID; } );

			state = playerSettings.Weapons.Find((WeaponState g) => { return g.GunID == sett.GunID; });
			if (state != null)
			{
				// During a trial the header shows the maximum level: with 5 upgrades it shows "5"
				// whatever UpgradeLevel is.
				var lvl = state.TrialTimestamp == 0 ? state.UpgradeLevel : sett.Upgrade.Count; 

				foreach (var levelText in upgradeLevelText)
				{
					levelText.text = lvl.ToString();
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		void UpdateUpgradeStates()
		{
			// A weapon with no upgrade levels shows none of the state widgets.
			if (sett.Upgrade.Count == 0)
			{
				states.SetActive(false);
				return;
			}

			bool isTournament = IsTournament;
			// This reduces to "not tournament, or locked", so in tournament mode the states block
			// shows only for a locked weapon.
			if (!isTournament || (isTournament && locked))
			{
				states.SetActive(true);
				var playerSettings = PlayFabManager.Instance.PlayerSettings;

				// Also shows the locked state while blueprints are still being collected and no
				// trial runs; this relies on UpdateGeneralInfoPanel having already set the
				// blueprints panel.
				lockedState.SetActive(locked || (infoBlueprints.gameObject.activeSelf && state.TrialTimestamp <= 0));

				if (lockedState.activeSelf)
				{
					defaultState.SetActive(false);
					inProgressState.SetActive(false);
					readyState.SetActive(false);
					trialState.SetActive(false);
				}
				else
				{
					// Only one state is shown, by priority: in progress, then trial, then ready or
					// default.
					inProgressState.SetActive(infoUpgrade.InProgress);

					if (infoUpgrade.InProgress)
					{
						readyState.SetActive(false);
						defaultState.SetActive(false);
						trialState.SetActive(false);
					}
					else
					{
						if (state.TrialTimestamp > 0)
						{
							readyState.SetActive(false);
							defaultState.SetActive(false);
							trialState.SetActive(true);
						}
						else
						{
							defaultState.SetActive(!infoUpgrade.CanUpgrade);
							readyState.SetActive(infoUpgrade.CanUpgrade);
							trialState.SetActive(false);
						}
					}
				}
			}
			else
			{
				states.SetActive(false);
			}
		}

		static bool IsTournament
		{
			get
			{
				var playerSettings = PlayFabManager.Instance.PlayerSettings;
				// Counts as not a tournament when player settings are not loaded.
				return playerSettings == null ? false : playerSettings.Tournament.TournamentMode;
			}
		}

		public class WeaponParams
		{
			public int damage;
			public int effectiveRange;
			public int bulletsPerClip;
			public float reloadTime;
		}

		void UpdateParams()
		{
			// The callback receives the current weapon's stats. With no ready weapon, it compares
			// the stats with themselves, so the parameter bars show no plus or minus.
			int attackRatio = GetAttackRatio( sett, state, (WeaponParams weaponParams) => 
			{
				var readyWeaponParams = GetWeaponParams( readySett, readySt );
				if (readyWeaponParams == null) readyWeaponParams = weaponParams;

				maxDamageParameter.UpdateView( weaponParams.damage, readyWeaponParams.damage );
				effectiveRangeParameter.UpdateView( weaponParams.effectiveRange, readyWeaponParams.effectiveRange );
				if ( bulletsPerClipParameter != null ) bulletsPerClipParameter.UpdateView( weaponParams.bulletsPerClip, readyWeaponParams.bulletsPerClip );
				if ( reloadTimeParameter != null ) reloadTimeParameter.UpdateView( weaponParams.reloadTime, readyWeaponParams.reloadTime );
			} );
			
			// attackRatioDiff is the ratio gained by the next upgrade level, and stays 0 at the
			// maximum level.
			if (sett.Upgrade.Count > state.UpgradeLevel)
			{
				var nextState = new WeaponState();
				nextState.UpgradeLevel = state.UpgradeLevel + 1;
				int nextAttackRatio = GetAttackRatio( sett, nextState );
				attackRatioDiff = nextAttackRatio - attackRatio;
			}
			else
			{
				attackRatioDiff = 0;
			}

			int otherAttackRatio = ( readySett == null || readySt == null ) ? attackRatio : GetAttackRatio( readySett, readySt );
			// Sign is 1 when the current weapon rates higher than the compared one, -1 when lower,
			// and 0 when equal or when there is nothing to compare.
			int sign = attackRatio > otherAttackRatio ? 1 : ( attackRatio < otherAttackRatio ? -1 : 0 );

			attackRatioView.UpdateView( attackRatio, sign, locked );
		}

		/// <summary>
		/// Returns null when either argument is null, which callers treat as "no stats".
		/// </summary>
		static WeaponParams GetWeaponParams( GunInitSettings sett, WeaponState state )
		{
			if ( sett == null || state == null )
			{
				return null;
			}

			if (IsTournament)
			{
				// A negative tournament value means no override. Example: Tournament.Damage -1
				// with Damage 30 yields 30.
				return new WeaponParams
				{
					damage =		sett.Tournament.Damage >= 0 ?		    sett.Tournament.Damage :		    sett.Damage,
					effectiveRange =sett.Tournament.EffectiveRange >= 0 ?   sett.Tournament.EffectiveRange : sett.EffectiveRange,
					bulletsPerClip =sett.Tournament.BulletsPerClip >= 0 ?   sett.Tournament.BulletsPerClip : sett.BulletsPerClip,
					reloadTime =	sett.Tournament.ReloadTime >= 0 ?	    sett.Tournament.ReloadTime :	sett.ReloadTime
				};
			}
			else
			{
				var upgrade = new GunUpgradeSettings();
				// Upgrade entries are cumulative per level at index level-1: level 2 adds
				// Upgrade[1]. Level 0 or out of range adds a freshly constructed
				// GunUpgradeSettings.
				if (state.UpgradeLevel > 0 && state.UpgradeLevel <= sett.Upgrade.Count)
				{
					upgrade = sett.Upgrade[ state.UpgradeLevel - 1 ];
				}
				if (state.TrialTimestamp > 0)
				{
					// A running trial always uses the last upgrade entry, whatever the stored
					// level is.
					upgrade = sett.Upgrade[ sett.Upgrade.Count - 1 ];
				}

				return new WeaponParams
				{
					damage =		sett.Damage +		upgrade.Damage, 
					effectiveRange =sett.EffectiveRange +	upgrade.EffectiveRange, 
					bulletsPerClip =sett.BulletsPerClip +	upgrade.BulletsPerClip, 
					reloadTime =	sett.ReloadTime +		upgrade.ReloadTime
				};
			}
		}

		/// <summary>
		/// Returns 0 without calling the callback when stats cannot be built. Otherwise it passes
		/// the stats to the callback first, then rates them with at least one bullet per clip and
		/// 1/FireRate as the time between shots.
		/// </summary>
		public static int GetAttackRatio( GunInitSettings sett, WeaponState state, System.Action<WeaponParams> updateActualParams = null )
		{
			var weaponParams = GetWeaponParams( sett, state );
			if ( weaponParams == null )
			{
				return 0;
			}

			if ( updateActualParams != null ) updateActualParams( weaponParams );

			return bl_UtilityHelper.CalcAttackRatio(
				Mathf.Max(   weaponParams.bulletsPerClip, 1    ),
				1.0f / sett.FireRate,
				weaponParams.reloadTime,
				weaponParams.damage
			);
		}
		/// <summary>
		/// A trial is offered only outside tournaments, while the blueprints panel is showing, and
		/// before any trial has started.
		/// </summary>
		public bool CanUseTrial
		{
			get
			{
				return !IsTournament && infoBlueprints.gameObject.activeSelf && state.TrialTimestamp == 0;
			}
		}
		public bool Locked { get { return locked; } }
		public bool  LockedInPack { get { return lockedInPack;  } }
		public bool TournamentOnly { get { return tournamentOnly; } }
		/// <summary>
		/// Written by UpdateParams and read by UpdateGeneralInfoPanel within the same UpdateView
		/// call.
		/// </summary>
		int attackRatioDiff;

		void UpdateCommonStat()
		{
			// Accuracy is good shots over all shots as a percentage, rounded and clamped to 0–100.
			// Example: 30 of 40 gives 75.
			int accuracyValue = Mathf.Clamp( Mathf.RoundToInt( (float)state.GoodShotsNumber / state.ShotsNumber * 100.0f ), 0, 100 );
			infoUpgrade.UpdateHeader( state.KillsNumber, state.ShotsNumber, accuracyValue );
		}

		/// <summary>
		/// Shows exactly one of the locked, blueprints or upgrade panels. Outside tournaments the
		/// choice is: locked, then blueprints short, then enough blueprints but not assembled, then
		/// the upgrade panel.
		/// </summary>
		void UpdateGeneralInfoPanel()
		{
			var previewSprite = WeaponFactory.GetPreviewGunSprite( sett.PreviewIcon );
			infoLocked.gameObject.SetActive(locked);

			var isTournament = IsTournament;

			if (!isTournament)
			{
				tournamentHint.SetActive(false);
			}

			if (isTournament)
			{
				infoUpgrade.gameObject.SetActive(!locked);
				infoBlueprints.gameObject.SetActive(false);

				UpdateCommonStat();

				tournamentHint.SetActive(!locked);

				if (!locked)
				{
					var info = new WeaponGeneralInfoUpgradePanel.UpgradePanelInfo()
					{
						hideStats = true
					};

					// Tournament view uses a fixed 0-of-1 mastery value, and the stats are hidden.
					infoUpgrade.UpdateView( previewSprite, 0, 1, info, this );

				}
				else
				{
					infoLocked.UpdateView(previewSprite, 0, 0, sett.InPack, sett.TournamentOnly);
				}
			}
			else
			{
				if (locked)
				{
					infoBlueprints.gameObject.SetActive(false);
					infoUpgrade.gameObject.SetActive(false);

					UpdateCommonStat();

					int currentLevel = PlayFabManager.Instance.PlayerSettings.Progress.CurrentLevel;
					infoLocked.UpdateView(previewSprite, currentLevel, sett.LevelToUnlock, sett.InPack, sett.TournamentOnly);
				}
				else if ( state.Blueprints < sett.BlueprintsNeeded )
				{
					// Blueprints are still being collected, so the panel opens in collection mode
					// (false).
					infoBlueprints.gameObject.SetActive(true);
					infoUpgrade.gameObject.SetActive(false);

					UpdateCommonStat();

					infoBlueprints.UpdateView( previewSprite, state.Blueprints, sett.BlueprintsNeeded, false, state, sett, this );

				}
				else if ( state.Blueprints >= sett.BlueprintsNeeded && sett.BlueprintsNeeded != 0 && !state.Assembled )
				{
					// Enough blueprints to assemble: the panel opens in assemble mode (true).
					// BlueprintsNeeded of 0 skips this step and goes to the upgrade panel.
					infoBlueprints.gameObject.SetActive( true );
					infoUpgrade.gameObject.SetActive( false );

					UpdateCommonStat();

					infoBlueprints.UpdateView( previewSprite, state.Blueprints, sett.BlueprintsNeeded, true, state, sett, this );
				}
				else
				{
					infoUpgrade.gameObject.SetActive(true);
					infoBlueprints.gameObject.SetActive(false);
				
					var info = new WeaponGeneralInfoUpgradePanel.UpgradePanelInfo()
					{
						killsNumber = state.KillsNumber,
						shotsNumber = state.ShotsNumber,
						accuracyValue = Mathf.Clamp(Mathf.RoundToInt((float)state.GoodShotsNumber / state.ShotsNumber * 100.0f), 0, 100),
						countdownTime = bl_UtilityHelper.GetDateTime(state.Timestamp)
					};

					// Mastery threshold for the next level, kept at least 1 even when the upgrade
					// entry lists 0.
					int nextUpgradeLevelValue = 1;
					int stateMasteryScore = state.MasteryScore;

					if (state.UpgradeLevel < sett.Upgrade.Count)
					{
						info.upgradeNowPrice = sett.Upgrade[state.UpgradeLevel].UpgradeNowPrice;
					}
					else if (state.UpgradeLevel > sett.Upgrade.Count)
					{
						// Clamps the player's stored level down to the number of upgrades; this
						// writes to the shared state object.
						state.UpgradeLevel = sett.Upgrade.Count;
						Debug.LogWarning("state.UpgradeLevel > sett.Upgrade.Count");
					}

					info.currentUpgradeLevel = state.UpgradeLevel;
					info.maxUpgradeLevel = sett.Upgrade.Count;

					// Capped at the maximum, so a fully upgraded weapon shows its last upgrade as
					// "next": with 5 upgrades, level 5 gives 5 and level 0 gives 1.
					int nextUpgradeLevel = Mathf.Min(state.UpgradeLevel + 1, sett.Upgrade.Count);

					// обрабатываем trial состояние (нажат trial для оружия)
					if (state.TrialTimestamp > 0)
					{
						info.currentUpgradeLevel = info.maxUpgradeLevel;
						nextUpgradeLevel = info.maxUpgradeLevel;
					}

					if (nextUpgradeLevel > 0 && nextUpgradeLevel <= sett.Upgrade.Count)
					{
						info.nextUpgrade = sett.Upgrade[nextUpgradeLevel - 1];
						info.nextUpgradeLevelValueToAttack = attackRatioDiff;
						nextUpgradeLevelValue = Mathf.Max(info.nextUpgrade.MasteryScore, 1);
					}
					else if (state.UpgradeLevel < sett.Upgrade.Count)
					{
						Debug.LogWarning("CurrentWeaponInfoPanel.UpdateGeneralInfoPanel() incorrect nextUpgradeLevel value!");
					}

					// Mastery is capped at the threshold so progress never shows past full: a
					// score of 120 against 100 shows 100.
					stateMasteryScore = Mathf.Min(stateMasteryScore, nextUpgradeLevelValue);

					infoUpgrade.UpdateView(previewSprite, stateMasteryScore, nextUpgradeLevelValue, info, this);
				}
			}
		}

		/// <summary>
		/// Waits one frame so the layout has sized the content before the arrows are evaluated.
		/// </summary>
		System.Collections.IEnumerator SendScrollChanged()
		{
			yield return null;
			OnScrollChanged( scrollRect );
		}

		public void CheckBadgeNew()
		{
			if (skinsController != null && skinsBadgeNew != null)
			{
				skinsBadgeNew.SetActive(skinsController.HasNewSkins);
			}
		}

		/// <summary>
		/// Raised with updateItems only when the state lookup succeeded.
		/// </summary>
		public System.Action< bool > OnViewUpdated;

		/// <summary>
		/// A null weapon is ignored. Rarity and skins still refresh when the state lookup fails; in
		/// that case state is null.
		/// </summary>
		public void UpdateView( GunInitSettings _sett, GunInitSettings _readySett = null, bool updateItems = false )
		{
			if (_sett == null) return;

			readySett = _readySett;
			sett = _sett;

			bool result = false;

			if (UpdateHeaderView())
			{
				UpdateParams();
				UpdateGeneralInfoPanel();
				UpdateUpgradeStates();

				scrollRect.verticalNormalizedPosition = 1.0f;
				// A coroutine cannot start on an inactive object, so the arrow refresh runs only
				// while the panel is active.
				if ( gameObject.activeInHierarchy ) StartCoroutine( SendScrollChanged() );
			
				if (description != null)
				{
					description.GetComponent<LocalizationTextUI>().LocalizationKey = sett.Description;
				}
				
				result = true;
			}
			else
			{
				Debug.LogWarning("CurrentWeaponInfoPanel.UpdateView() can't update!");
			}

			if (rarityView != null)
			{
				rarityView.UpdateView(sett.Rarity);
			}
			if (rarityNameView != null)
			{
				rarityNameView.UpdateView(sett.Rarity);
			}
			if (skinsController != null)
			{
				skinsAvailableState.SetActive(sett.Skins.Count > 0);
				skinsUnavailableState.SetActive(sett.Skins.Count <= 0);
				// Expects a DragWeaponPreview child; skins update only once a preview object has
				// been assigned to it.
				var preview = GetComponentInChildren<DragWeaponPreview>().GetPreview();
				if (preview != null)
				{
					skinsController.UpdateView(state, sett.Skins, preview.gameObject);
				}
				if (skinsBadgeNew != null)
				{
					skinsBadgeNew.SetActive(skinsController.HasNewSkins);
				}
			}
			if (result)
			{
				OnViewUpdated?.Invoke(updateItems);
			}
		}
	}
}
