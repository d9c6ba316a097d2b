/*
 * Builds and runs one player's first-person weapon set: it creates a gun instance for each weapon
 * the loadouts use, keyed by gun ID in allGuns, then equips the current one on the character's
 * animator and hand containers. Settings come from PlayFabManager item settings, with
 * WeaponFactory as a fallback. LoadGuns fills allGuns, and TakeCurrentWeapon or TakeWeapon shows
 * the gun, swaps the animator controller, publishes Photon player properties and mirrors the gun
 * on playerSync. Update reads input and starts melee or grenade swaps; these coroutines write the
 * sub-gun ID into the loadout through CurrentGunID and restore it afterwards, while CanSwich
 * blocks overlapping swaps. A character change re-runs Start to find the new animator and
 * containers, then reloads and re-equips the guns.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using UnityEngine;
using ExitGames.Client.Photon;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.Game;
using EvmeTra.Game.Player;
using UnityEngine.Rendering;
using CrossPlatformInputManager = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager;
using EvmeTra.UI.Game.GamePlayHUD;
using EvmeTra.PlayerControls;
using System;

public class bl_GunManager : MonoBehaviour
{
	public EvmeTra.Game.Player.Slots Slots
	{
		get
		{
			return this.slots;
		}
	}

	GamePlayHUDController GameplayHUD
	{
		get
		{
			// The HUD is resolved once and cached; it stays null while there is no game manager,
			// so every caller checks it for null.
			if (this.gameplayHUD == null && this.gameManager != null) {
				this.gameplayHUD = this.gameManager.GetComponent<bl_RoomMenu>().GamePlayHUD;
			}
			return this.gameplayHUD;
		}
	}

	/// <summary>
	/// Subscribes to settings loads so the guns are rebuilt once player data arrives, and caches
	/// the controls and the game manager that the later methods use.
	/// </summary>
	private void Awake()
	{
		if (this.settingsStorage != null)
			this.settingsStorage.OnDataLoaded += OnDataLoaded;

		playerControls = bl_UtilityHelper.PlayerControls;
		gameManager = bl_UtilityHelper.GetGameManager;
		// Without a game manager this is never treated as a tutorial.
		isTutor = gameManager == null ? false : gameManager.IsTutor;

		if (isTutor) {
			bl_EventHandler.UpdateSlotEvent("Grenade", -1);
		}
	}

	/// <summary>
	/// Re-run by OnCharacterChanged. With a character name set, the animator comes from the first
	/// child whose name contains it; if no child matches, m_HeatAnimator keeps its previous value,
	/// which is null on the first run.
	/// </summary>
	void Start()
	{
		if (animatorContainer == null) {
			animatorContainer = transform;
		}
		if (animatorContainer.childCount > 0) {
			if (curCharacterName != string.Empty) {
				foreach (Transform t in animatorContainer) {
					if (t.name.Contains(curCharacterName)) {
						m_HeatAnimator = t.GetComponent<Animator>();
						break;
					}
				}
			} else {
				m_HeatAnimator = animatorContainer.GetChild(0).GetComponent<Animator>();
			}
			// The containers are searched under the whole animator container, not only under the
			// matched child.
			LoadGunContainers(animatorContainer);
		}
	}

	private void OnCharacterChanged(string characterName)
	{
		// For the two listed character names, the right and left container names are swapped, so
		// the right-hand gun parts go into the left-hand bones.
		isAVED = characterName == "Character_13" || characterName == "Character_14";

		if (isAVED) {
			leftHandPrimaryGun = true;
			R_GunBodyContainerName = "additional_facilities_test_L";
			R_GunBreechblockContainerName = "breechblock_test_L";
			R_GunMagazineContainerName = "magazine_test_L";

			L_GunBodyContainerName = "additional_facilities_test_R";
			L_GunBreechblockContainerName = "breechblock_test_R";
			L_GunMagazineContainerName = "magazine_test_R";
		} else {
			leftHandPrimaryGun = false;
			R_GunBodyContainerName = "additional_facilities_test_R";
			R_GunBreechblockContainerName = "breechblock_test_R";
			R_GunMagazineContainerName = "magazine_test_R";

			L_GunBodyContainerName = "additional_facilities_test_L";
			L_GunBreechblockContainerName = "breechblock_test_L";
			L_GunMagazineContainerName = "magazine_test_L";
		}

		// When inactive, only the container names change. curCharacterName is not updated then, so
		// a later Start still matches the old name.
		if (this.gameObject.activeInHierarchy) {
			curCharacterName = characterName;
			// Clearing gunActivated makes TakeCurrentWeapon re-equip even when the gun ID is
			// unchanged.
			gunActivated = false;
			// Start must run before LoadGuns, so that the new animator and containers exist when
			// guns are set up and parented.
			Start();
			LoadGuns();
			if (!this.isTutor) {
				TakeCurrentWeapon();
			}
		}
	}

	private void DestroyChildren(Transform parent)
	{
		// Unity defers Destroy to the end of the frame, so the children can still be enumerated
		// safely inside this loop.
		foreach (Transform t in parent) {
			UnityEngine.Object.Destroy(t.gameObject);
		}
	}

	private void DestroyOldGuns()
	{
		// Returns early until LoadGunContainers has run, because the container lookups below need
		// both body containers.
		if (R_GunBodyContainer == null || L_GunBodyContainer == null) {
			return;
		}

		bl_Gun[] guns = gameObject.GetComponentsInChildren<bl_Gun>(true);
		foreach (bl_Gun gun in guns) {
			UnityEngine.Object.Destroy(gun.gameObject);
		}

		// A DoubleGunHelper holder is removed as a whole; otherwise each single gun parked in a
		// body container is removed.
		DoubleGunHelper doubleGunHelper = R_GunBodyContainer.GetComponentInChildren<DoubleGunHelper>();
		if (doubleGunHelper != null) {
			UnityEngine.Object.Destroy(doubleGunHelper.gameObject);
		} else {
			bl_Gun gun = R_GunBodyContainer.GetComponentInChildren<bl_Gun>();
			if (gun != null) {
				UnityEngine.Object.Destroy(gun.gameObject);
			}

			gun = L_GunBodyContainer.GetComponentInChildren<bl_Gun>();
			if (gun != null) {
				UnityEngine.Object.Destroy(gun.gameObject);
			}
		}

		doubleGunHelper = L_GunBodyContainer.GetComponentInChildren<DoubleGunHelper>();
		if (doubleGunHelper != null) {
			UnityEngine.Object.Destroy(doubleGunHelper.gameObject);
		}

		// TakeWeapon moves breechblocks and magazines out of the gun's own hierarchy, so
		// destroying a gun leaves these parts behind unless the containers are cleared here.
		DestroyChildren(R_GunBreechblockContainer);
		DestroyChildren(R_GunMagazineContainer);
		DestroyChildren(L_GunBreechblockContainer);
		DestroyChildren(L_GunMagazineContainer);
	}

	private void LoadGunContainers(Transform parent)
	{
		// The breechblock and magazine containers are searched beneath their body container, so
		// the body container must be found first.
		R_GunBodyContainer = parent.FindDeepChild(R_GunBodyContainerName);
		R_GunBreechblockContainer = R_GunBodyContainer.FindDeepChild(R_GunBreechblockContainerName);
		R_GunMagazineContainer = R_GunBodyContainer.FindDeepChild(R_GunMagazineContainerName);

		L_GunBodyContainer = parent.FindDeepChild(L_GunBodyContainerName);
		L_GunBreechblockContainer = L_GunBodyContainer.FindDeepChild(L_GunBreechblockContainerName);
		L_GunMagazineContainer = L_GunBodyContainer.FindDeepChild(L_GunMagazineContainerName);
	}

	private void SetAsPreviewGun(bl_Gun gun)
	{
		// Every renderer is put on the animator container's layer, so the gun shares the
		// character's layer.
		Renderer[] renderers = gun.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			if (lightProbesOff) {
				renderer.lightProbeUsage = LightProbeUsage.Off;
			}
			renderer.gameObject.layer = animatorContainer.gameObject.layer;
		}
	}

	/// <summary>
	/// Rebuilds allGuns and returns whether gun settings were found at all, not whether any gun was
	/// created.
	/// </summary>
	private bool LoadGuns()
	{
		// allGuns is cleared even when no settings are found. A GunID listed twice in settings
		// would throw, because Dictionary.Add rejects duplicate keys.
		allGuns.Clear();

		bool hasSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out settings);
		if (!hasSettings) {
			settings = WeaponFactory.GetGunSettings();
			hasSettings = settings != null;
		}
		if (hasSettings) {
			DestroyOldGuns();
			foreach (GunInitSettings st in settings) {
				// Hidden entries are skipped, except for the gun currently equipped.
				if (!st.Visible && CurrentGunID != st.GunID) {
					continue;
				}
				GameObject go = WeaponFactory.GetGun(st.GunID);
				if (go != null) {
					bl_Gun gun = go.GetComponent<bl_Gun>();
					WeaponState weaponState = null;
					if (gun != null) {
						// Only guns named in some loadout are created, plus the tutorial gun in a
						// tutorial.
						if (HasInLoadout(gun.GunID) || (isTutor && gun.GunID == this.tutorGunID)) {
							PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
							// Without PlayerSettings, only a preview gets a plain, disabled copy
							// with no SetUp; in gameplay nothing is created.
							if (ps == null) {
								if (isPreview) {
									bl_Gun newGun = Instantiate(gun, transform, false);
									newGun.Enabled = false;
									newGun.gameObject.SetActive(false);
									allGuns.Add(st.GunID, newGun);
									if (settingsStorage.Settings != null && isAVED && CurrentLoadout.Melee == st.GunID) {
										ShowSaw(st.GunID);
									}
								}
							} else {
								weaponState = ps.Weapons.Find(g => g.GunID == gun.GunID);
								// A missing weapon state is created and appended to the player's
								// settings so that SetUp always has one.
								if (weaponState == null)
								{
									weaponState = new WeaponState();
									weaponState.GunID = gun.GunID;
									weaponState.ItemID = st.ItemID;
									ps.Weapons.Add(weaponState);
								}

								if (weaponState != null) {
									bl_Gun newGun = Instantiate(gun, transform, false);
									newGun.SetUp(st, weaponState, m_HeatAnimator, ps.Tournament.TournamentMode);
									// Preview copies stay disabled so they don't react to input;
									// only gameplay copies get their melee speed computed.
									newGun.Enabled = !isPreview;
									if (!isPreview) {
										newGun.CalcMeleeSpeed();
									}
									// Every instance starts inactive; TakeWeapon or ShowSaw
									// activates it later.
									newGun.gameObject.SetActive(false);
									allGuns.Add(st.GunID, newGun);
									if (isTutor && newGun.GunID == this.tutorGunID) {
										// In a tutorial, the tutorial gun becomes current, which
										// writes its ID into the loadout's PrimaryWeaponID.
										CurrentGunID = st.GunID;
									}
									if (weaponState.ItemID == string.Empty) {
										weaponState.ItemID = st.ItemID;
										// Removing and re-adding the state moves it to the end of
										// the list after its ItemID is filled in.
										ps.Weapons.Remove(weaponState);
										ps.Weapons.Add(weaponState);
									}
									// The left-hand characters show the loadout's melee weapon in
									// the left hand straight away.
									if (settingsStorage.Settings != null && isAVED && CurrentLoadout.Melee == st.GunID) {
										ShowSaw(st.GunID);
									}
								}
							}
						}
					}
				}
			}
		}

		return hasSettings;
	}

	private bool HasInLoadout(int gunID)
	{
		// Without a game manager, every gun counts as part of the loadout.
		if (gameManager == null) {
			return true;
		}
		PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
		// Every loadout is checked, not only the current one. With no loadouts the loop never
		// runs, so even primaryGunId returns false.
		for (int i = 0; i < ps.Loadouts.Count; i++) {
			PlayerSettingsData.LoadoutData li = ps.Loadouts[i];
			if (primaryGunId == gunID || li.PrimaryWeaponID == gunID || li.Melee == gunID || li.Grenade == gunID) {
				return true;
			}
		}
		return false;
	}

	private void OnDataLoaded(PlayerSettingsData playerSettings)
	{
		LoadGuns();

		// In a tutorial outside preview, loading the guns does not equip one.
		if (this.isPreview || !this.isTutor) {
			OnShowPlayerWeapon();
		}
	}

	//For testing
	IEnumerator TestOnShowPlayerWeapon()
	{
		yield return new WaitForSeconds(10);
		bl_EventHandler.ShowPlayerWeaponEvent();
	}

	void OnShowPlayerWeapon()
	{
		// Does nothing while the current gun ID has no instance.
		if (allGuns.Count > 0 && allGuns.ContainsKey(CurrentGunID)) {
			TakeWeapon(allGuns[CurrentGunID]);
		}
	}

	public Customization Customization
	{
		get
		{
			return customization;
		}
	}

	void OnGrenadeTimerTimeout()
	{
		// Set by the HUD grenade timer; Update then throws the grenade as if the button had been
		// released.
		grenadeTimeout = true;
	}

	void OnEnable()
	{
		// These subscriptions are undone in OnDisable.
		customization.OnCharacterChanged += OnCharacterChanged;
		bl_EventHandler.OnShowPlayerWeapon += OnShowPlayerWeapon;

		if (GameplayHUD != null) {
			GameplayHUD.GrenadeTimer.OnTimerTimeout += OnGrenadeTimerTimeout;
		}
	}

	void OnDisable()
	{
		customization.OnCharacterChanged -= OnCharacterChanged;
		bl_EventHandler.OnShowPlayerWeapon -= OnShowPlayerWeapon;

		PlayerSettingsData.LoadoutData l = CurrentLoadout;
		// If the object is disabled during a melee or grenade swap, the loadout still holds the
		// sub-gun ID, so it is put back to the last equipped gun.
		if (!isPreview && l != null && (l.PrimaryWeaponID == l.Melee || l.PrimaryWeaponID == l.Grenade)) {
			CurrentGunID = primaryGunId;
		}

		if (GameplayHUD != null) {
			GameplayHUD.GrenadeTimer.OnTimerTimeout -= OnGrenadeTimerTimeout;
		}
	}

	/// <summary>
	/// Reads and writes the current loadout's PrimaryWeaponID, so a swap changes persistent loadout
	/// data; it is -1 when settings are not loaded. In preview, a sub-gun ID is masked: with
	/// primaryGunId 3 and PrimaryWeaponID equal to Melee 7, the getter returns 3 in preview and 7
	/// in gameplay.
	/// </summary>
	int CurrentGunID
	{
		get
		{
			PlayerSettingsData.LoadoutData l = CurrentLoadout;
			if (l == null) {
				return -1;
			}
			if (isPreview && primaryGunId >= 0) {
				if (l.PrimaryWeaponID == l.Melee || l.PrimaryWeaponID == l.Grenade) {
					return primaryGunId;
				}
			}
			return l.PrimaryWeaponID;
		}
		set
		{
			PlayerSettingsData.LoadoutData l = CurrentLoadout;
			if (l != null) {
				// Writes are dropped while no settings are loaded.
				l.PrimaryWeaponID = value;
			}
		}
	}

	PlayerSettingsData.LoadoutData CurrentLoadout
	{
		get
		{
			// Update and HasInLoadout read their loadouts from PlayFabManager.PlayerSettings
			// rather than from this storage.
			if (settingsStorage.Settings != null)
				return settingsStorage.Settings.Loadouts[settingsStorage.Settings.CurrentLoadout];
			return null;
		}
	}

	/// <summary>
	/// Returns subGunID when it can be used, otherwise -1. For example, with grenade 12 and current
	/// gun 4, the result is 12 if gun 12 exists and is Ready and gun 4 is neither reloading nor in
	/// front of a wall. The current gun must exist in allGuns by the time the last checks run.
	/// </summary>
	int CanUseSubGun(int subGunID)
	{
		if (subGunID != CurrentGunID && subGunID >= 0 &&
		        allGuns.ContainsKey(subGunID) &&
		        allGuns[subGunID].Ready && !allGuns[CurrentGunID].isReloading && !allGuns[CurrentGunID].inFrontOfTheWall) {
			return subGunID;
		}
		return -1;
	}

	void Update()
	{
		// Previews and empty gun sets take no input.
		if (allGuns.Count == 0 || isPreview) {
			return;
		}

		// Mirrors the held state every frame; the firing loop in Stab keeps going while this is
		// true.
		attackMelee = CrossPlatformInputManager.GetButton("AttackMelee");

		if (CanSwich) {
			bool grenadeBtnAction = false;
			if (CrossPlatformInputManager.GetButton("AttackGrenade")) {
				// Hold time builds up while the button is held, and over time builds up only while
				// the pointer is over the grenade button. The action fires once both pass 0.5 s;
				// setting the pressed time to -1 stops it repeating until release. Holding 0.6 s
				// with 0.2 s off the button gives an over time of 0.4, so there is no throw yet.
				if (attackGrenadePressedTime >= 0) {
					attackGrenadePressedTime += Time.deltaTime;
					if (playerControls.pointerOverButton == "AttackGrenade") {
						attackGrenadeOverTime += Time.deltaTime;
					}

					grenadeBtnAction = attackGrenadePressedTime > 0.5f && attackGrenadeOverTime > 0.5f;
					if (grenadeBtnAction) {
						attackGrenadePressedTime = -1;
					}
				}
			}
			else
			{
				// A release after a short press that stayed over the button throws: a 0.2 s tap
				// gives equal times of 0.2. After a long-hold trigger, the pressed time is -1, so
				// the release does not fire again.
				if (attackGrenadeOverTime != 0 && attackGrenadeOverTime == attackGrenadePressedTime) {
					grenadeBtnAction = true;
				}
				attackGrenadeOverTime = 0;
				attackGrenadePressedTime = 0;
			}

			if (grenadeBtnAction) {
				PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
				PlayerSettingsData.LoadoutData l = ps.Loadouts[ps.CurrentLoadout];
				// Reloading is stopped before the sub gun is checked, even if the sub gun then
				// turns out to be unusable.
				CurrentGun.StopReloading();
				int grenadeID = CanUseSubGun(l.Grenade);
				if (grenadeID >= 0) {
					// Only checks a grenade slot here; the slot is spent on release, in the stage
					// below.
					if (isTutor || slots.CanUseSlot("Grenade")) {
						StartThrowGrenade(CurrentGunID, grenadeID);
					}
				}
			}
			else if (CrossPlatformInputManager.GetButtonDown("AttackMelee")) {
				PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
				PlayerSettingsData.LoadoutData l = ps.Loadouts[ps.CurrentLoadout];
				CurrentGun.StopReloading();
				int knifeID = CanUseSubGun(l.Melee);
				if (knifeID >= 0) {
					StartCoroutine(Stab(CurrentGunID, knifeID));
				}
			}
		}

		if (!grenadeWasThrown) {
			// Throws when the HUD timer runs out or the button is released, but only after
			// StartThrowGrenade has made the grenade current.
			if (grenadeTimeout || !grenadeTimeout && CrossPlatformInputManager.GetButtonUp("AttackGrenade")) {
				PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
				PlayerSettingsData.LoadoutData l = ps.Loadouts[ps.CurrentLoadout];
				if (CurrentGunID == l.Grenade) {
					if (isTutor || slots.UseSlot("Grenade")) {
						// primaryGunId is passed as the gun to return to, because CurrentGunID now
						// holds the grenade.
						StartCoroutine(ThrowGrenade(primaryGunId, l.Grenade, grenadeTimeout));
						grenadeTimeout = false;
					}
				}
			}
		}

		// While the trajectory is visible, the velocity is recomputed every frame. It is the
		// grenade's bulletSpeed along this transform's forward plus the trajectory object's
		// forward unit vector: speed 10 with both aligned gives a length of 11.
		if (trajectoryPath != null && trajectoryPath.Visible)
		{
			PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			PlayerSettingsData.LoadoutData l = ps.Loadouts[ps.CurrentLoadout];
			bl_Gun gun = allGuns[l.Grenade];
			Transform playerTransform = trajectoryPath.transform;
			Vector3 playerVelocity = playerTransform.TransformDirection(0, 0, 1);
			Vector3 velocity = gun.bulletSpeed * transform.forward + playerVelocity;
			trajectoryPath.Show(velocity, true, null);
		}
	}

	/// <summary>
	/// Mirrors the gun on the networked body model. Knives use the left container and other guns
	/// the right. If that container already holds a network gun or a double-gun holder, only the
	/// skin changes.
	/// </summary>
	private void SetupNetworkGun(bl_Gun gun)
	{
		bl_PlayerSync playerSync = this.playerSync;
		if (playerSync != null && gun != null) {
			bl_NetworkGun netGun = WeaponFactory.GetNetworkGun(gun.GunID).GetComponent<bl_NetworkGun>();
			Transform gunBodyContainer = gun.typeOfGun == bl_Gun.weaponType.Knife ? playerSync.L_GunBodyContainer : playerSync.R_GunBodyContainer;
			bl_NetworkGun nGun = gunBodyContainer.GetComponentInChildren<bl_NetworkGun>();
			if (nGun != null) {
				playerSync.ChangeSkin(gun.skinPrefix, gun.typeOfGun.ToString());
			} else {
				DoubleGunHelper doubleHelper = gunBodyContainer.GetComponentInChildren<DoubleGunHelper>();
				if (doubleHelper != null) {
					playerSync.ChangeSkin(gun.skinPrefix, gun.typeOfGun.ToString());
				} else {
					bl_NetworkGun newGun = Instantiate(netGun, gunBodyContainer, false);
					if (newGun != null) {
						Transform newGunChildR = null;
						Transform newGunChildL = null;
						for (int i = 0; i < newGun.transform.childCount; i++) {
							Transform child = newGun.transform.GetChild(i);
							// "_L" is tested before "_R", so a child whose name has both counts as
							// left, and the last matching child wins on each side.
							if (child.name.Contains("_L")) {
								newGunChildL = child;
							} else if (child.name.Contains("_R")) {
								newGunChildR = child;
							}
						}
						newGun.SetGun(gun);
						if (newGunChildR == null && newGunChildL == null) {
							if (newGun.Is(bl_Gun.weaponType.Knife)) {
								playerSync.SetupGunParts(newGun.transform, playerSync.L_GunBreechblockContainer, playerSync.L_GunMagazineContainer);
							} else {
								playerSync.SetupGunParts(newGun.transform, playerSync.R_GunBreechblockContainer, playerSync.R_GunMagazineContainer);
							}
						} else {
							// Only the left half is reparented; the right half stays under newGun
							// in the right-hand container.
							if (newGunChildL != null) newGunChildL.SetParent(playerSync.L_GunBodyContainer, false);
							playerSync.SetupGunParts(newGunChildR, playerSync.R_GunBreechblockContainer, playerSync.R_GunMagazineContainer);
							playerSync.SetupGunParts(newGunChildL, playerSync.L_GunBreechblockContainer, playerSync.L_GunMagazineContainer);
						}
					}
					playerSync.ChangeSkin(gun.skinPrefix, gun.typeOfGun.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Toggles the gun and each of its parts separately, because TakeWeapon moves breechblocks and
	/// magazines out of the gun hierarchy. Negative IDs are ignored, and unknown IDs only log a
	/// warning.
	/// </summary>
	private void SwitchGunParts(int gunID, bool active)
	{
		if (gunID < 0) {
			return;
		}

		if (!allGuns.ContainsKey(gunID)) {
			Debug.LogWarning("SwitchGunParts() can't find gunID = " + gunID + " in allGuns");
			return;
		}
		bl_Gun gun = allGuns[gunID];
		// Unity's Equals(null) is true for a destroyed object, so a gun whose body has been
		// destroyed is skipped.
		if (gun == null || gun.R_GunBody.Equals(null) )
		{
			return;
		}

		if (gun.R_GunBreechblock != null) {
			gun.R_GunBreechblock.gameObject.SetActive(active);
		}

		if (gun.R_GunMagazine != null) {
			gun.R_GunMagazine.gameObject.SetActive(active);
		}

		if (gun.R_GunBody != null) {
			gun.R_GunBody.gameObject.SetActive(active);
		}

		if (gun.L_GunBreechblock != null) {
			gun.L_GunBreechblock.gameObject.SetActive(active);
		}

		if (gun.L_GunMagazine != null) {
			gun.L_GunMagazine.gameObject.SetActive(active);
		}

		if (gun.L_GunBody != null) {
			gun.L_GunBody.gameObject.SetActive(active);
		}

		gun.gameObject.SetActive(active);
	}

	public bool HideGun(int gunID)
	{
		bl_Gun gun = null;
		// Deactivates only the gun root; parts that were moved into other containers keep their
		// state.
		if (allGuns.TryGetValue(gunID, out gun)) {
			gun.gameObject.SetActive(false);
			return true;
		}
		return false;
	}

	public bool TakeCurrentWeapon()
	{
		// Loads guns on demand, and fails only when no gun settings can be found.
		if (allGuns.Count == 0 && !LoadGuns()) {
			return false;
		}

		PlayerSettingsData.LoadoutData l = CurrentLoadout;
		// For left-hand characters that already show a saw, the shown melee is switched when the
		// loadout's melee has changed.
		if (l != null && isAVED && useSaw >= 0) {
			if (l.PreviosMelee >= 0 && l.Melee != l.PreviosMelee)
			{
				if (allGuns.ContainsKey(l.PreviosMelee)) {
					bl_Gun previosMelee = allGuns[l.PreviosMelee];
					previosMelee.gameObject.SetActive(false);
				}

				if (allGuns.ContainsKey(l.Melee)) {
					ShowSaw(l.Melee);
				}
			}

			if (l.Melee != useSaw) {
				if (allGuns.ContainsKey(useSaw)) {
					bl_Gun previosMelee = allGuns[useSaw];
					previosMelee.gameObject.SetActive(false);
				}

				if (allGuns.ContainsKey(l.Melee)) {
					ShowSaw(l.Melee);
				}
			}
		}

		// With primaryGunId 3 and CurrentGunID 5, gun 3's parts are hidden and gun 5's are shown
		// and equipped. If both are 5 and a gun is active, nothing changes and the method returns
		// false.
		if (primaryGunId != CurrentGunID || !gunActivated) {
			if (allGuns.ContainsKey(CurrentGunID)) {
				SwitchGunParts(primaryGunId, false);
				SwitchGunParts(CurrentGunID, true);

				TakeWeapon(allGuns[CurrentGunID]);
				return true;
			}
		}

		return false;
	}

	public bool GunActivated
	{
		get { return gunActivated; }
		set { gunActivated = value; }
	}

	private void TakeWeapon(bl_Gun gun)
	{
		// Without an animator nothing is equipped, and primaryGunId keeps its old value.
		if (m_HeatAnimator == null) {
			return;
		}

		if (!isPreview && !this.isTutor && PhotonNetwork.connected) {
			// Publishes the weapon to the other players in the Photon room, but only in networked
			// gameplay outside tutorials.
			ExitGames.Client.Photon.Hashtable custom = new ExitGames.Client.Photon.Hashtable()
			{
                {"WeaponKey", gun.previewIcon},
                {"WeaponLevel", gun.upgradeLevel },
				{"WeaponRarity", gun.rarity }
			};
			PhotonNetwork.player.SetCustomProperties(custom, null, false);
		}

		gunActivated = true;
		gun.gameObject.SetActive(true);
		gun.Enabled = !isPreview;
		CanSwich = true;
		if (gun.AnimController(isPreview, null) != null) {
			m_HeatAnimator.runtimeAnimatorController = gun.AnimController(isPreview, null);
			// Rebind is needed after the controller swap so the animator binds again to the
			// character's transforms.
			m_HeatAnimator.Rebind();
			if (isPreview) {
				SetAsPreviewGun(gun);
			}

			Transform newGunChildR = null;
			Transform newGunChildL = null;
			for (int i = 0; i < gun.transform.childCount; i++) {
				Transform child = gun.transform.GetChild(i);
				if (child.name.Contains("_L")) {
					newGunChildL = child;
				} else if (child.name.Contains("_R")) {
					newGunChildR = child;
				}
			}

			// A gun without _L/_R halves goes whole into the right body container. Its breechblock
			// and magazine move to their containers with a zeroed local pose, so they snap onto
			// the bones.
			if (newGunChildR == null && newGunChildL == null) {
				gun.transform.SetParent(R_GunBodyContainer, false);
				gun.R_GunBreechblock.SetParent(R_GunBreechblockContainer, false);
				gun.R_GunBreechblock.localPosition = Vector3.zero;
				gun.R_GunBreechblock.localRotation = Quaternion.identity;
				gun.R_GunMagazine.SetParent(R_GunMagazineContainer, false);
				gun.R_GunMagazine.localPosition = Vector3.zero;
				gun.R_GunMagazine.localRotation = Quaternion.identity;
			} else {
				newGunChildR.SetParent(R_GunBodyContainer, false);
				newGunChildL.SetParent(L_GunBodyContainer, false);
				gun.R_GunBreechblock.SetParent(R_GunBreechblockContainer, false);
				gun.R_GunBreechblock.localPosition = Vector3.zero;
				gun.R_GunBreechblock.localRotation = Quaternion.identity;
				gun.R_GunMagazine.SetParent(R_GunMagazineContainer, false);
				gun.R_GunMagazine.localPosition = Vector3.zero;
				gun.R_GunMagazine.localRotation = Quaternion.identity;

				gun.L_GunBreechblock.SetParent(L_GunBreechblockContainer, false);
				gun.L_GunBreechblock.localPosition = Vector3.zero;
				gun.L_GunBreechblock.localRotation = Quaternion.identity;
				gun.L_GunMagazine.SetParent(L_GunMagazineContainer, false);
				gun.L_GunMagazine.localPosition = Vector3.zero;
				gun.L_GunMagazine.localRotation = Quaternion.identity;
			}
		}

		SetupNetworkGun(gun);

		// The left-hand saw's network copy is refreshed as well.
		if (useSaw >= 0 && allGuns.ContainsKey(useSaw)) {
			SetupNetworkGun(allGuns[useSaw]);
		}

		// Set last, so primaryGunId names the gun most recently equipped; swaps return to it.
		primaryGunId = CurrentGunID;
	}

	public int PrimaryGunId
	{
		get
		{
			return primaryGunId;
		}
	}

	public bl_Gun CurrentGun
	{
		get
		{
			// Null when there are no guns, no settings, or no instance for the current ID.
			return allGuns.Count == 0 || settingsStorage.Settings == null || !allGuns.ContainsKey(CurrentGunID) ? null : allGuns[CurrentGunID];
		}
	}

	/// <summary>
	/// During Stab, CurrentGunID is already the melee, so this uses the melee's fireRate: 0.8 gives
	/// 0.4 s.
	/// </summary>
	public float KnifeSwitchTime
	{
		get
		{
			if (CurrentGun != null) {
				return CurrentGun.fireRate / 2;
			} else {
				return SwichTime;
			}
		}
	}

	//*Basic functions:
	public void PresentGunAnimation()
	{
		if (m_HeatAnimator != null) {
		} 
	}

	/// <summary>
	/// meleeID must exist in allGuns. The saw stays visible but disabled in the left hand, and
	/// useSaw records its ID.
	/// </summary>
	private void ShowSaw(int meleeID)
	{
		if (L_GunBodyContainer == null) {
			return;
		}

		bl_Gun saw = allGuns[meleeID];
		saw.transform.SetParent(L_GunBodyContainer, false);
		saw.gameObject.SetActive(true);
		saw.Enabled = false;
		useSaw = meleeID;
		if (isPreview) {
			SetAsPreviewGun(saw);
		}
	}

	/// <summary>
	/// Melee swap, run while the melee button is held. The animation speed is meleeSpeed / (2 ×
	/// KnifeSwitchTime): meleeSpeed 1 with a melee fireRate of 0.5 gives 1 / 0.5 = 2.
	/// </summary>
	IEnumerator Stab(int currentId, int meleeID)
	{
		bl_Gun current = allGuns[currentId];
		bl_Gun melee = allGuns[meleeID];
		Animator meleeAnimator = melee.GetComponentInChildren<Animator>();

		attackMelee = true;
		melee.Enabled = true;
		// Writes the melee ID into the loadout; it is restored at the end, or by OnDisable if the
		// swap is cut short.
		CurrentGunID = meleeID;
		CanSwich = false;

		if (m_HeatAnimator != null) {
			if (melee.meleeTypeID >= 0) {
				m_HeatAnimator.SetInteger("MeleeType", melee.meleeTypeID);
			}
			float speedCoefficient = melee.meleeSpeed / (KnifeSwitchTime * 2);
			m_HeatAnimator.SetFloat("MeleeSpeedCoefficient", speedCoefficient);
			m_HeatAnimator.SetTrigger("UseStab");
			if (meleeAnimator != null) {
				meleeAnimator.SetFloat("MeleeSpeedCoefficient", speedCoefficient);
				meleeAnimator.SetTrigger("UseStab");
			}
		}

		current.DisableWeapon(DoubleGunHelper.Hand.Left, false);
		melee.transform.SetParent(L_GunBodyContainer, false);
		// The melee is activated only after it has been reparented and one frame has passed.
		yield return null;

		melee.gameObject.SetActive(true);
		current.ActivateDoubleGun(DoubleGunHelper.Hand.Left, false);
		yield return new WaitForSeconds(KnifeSwitchTime);

		// Fires at least once, even for a tap, and then once per frame while the button stays
		// held.
		do {
			yield return null;
			melee.Knife_Fire();
		} while (attackMelee);

		if (m_HeatAnimator != null) {
			m_HeatAnimator.SetTrigger("FinishStab");
			if (meleeAnimator != null) {
				meleeAnimator.SetTrigger("FinishStab");
			}
		}
		yield return new WaitForSeconds(KnifeSwitchTime);

		melee.DisableWeapon(DoubleGunHelper.Hand.Unknow, true);
		// When a saw is shown, the melee stays visible in the left hand after the stab.
		if (useSaw < 0) {
			melee.gameObject.SetActive(false);
		}
		current.EnableWeapon(DoubleGunHelper.Hand.Left);
		CurrentGunID = currentId;
		melee.Enabled = false;
		CanSwich = true;
		current.CheckReloading();
	}

	public string GetSawSkinPrefix()
	{
		string skinPrefix = string.Empty;
		if (useSaw >= 0 && allGuns.ContainsKey(useSaw)) {
			skinPrefix = allGuns[useSaw].skinPrefix;
		}
		return skinPrefix;
	}

	/// <summary>
	/// Starts the wind-up: the grenade becomes current and switching is locked. The muzzle moves to
	/// the trajectory object when there is one, and the trajectory callback starts the HUD grenade
	/// timer whose timeout throws the grenade automatically.
	/// </summary>
	void StartThrowGrenade(int currentId, int grenadeId)
	{
		if (m_HeatAnimator != null) {
			m_HeatAnimator.SetTrigger("UseGranede");
		}

		bl_Gun current = allGuns[currentId];
		bl_Gun grenade = allGuns[grenadeId];
		grenade.muzzlePoint = L_GunBodyContainer.parent;

		if (trajectoryPath != null) {
			Transform playerTransform = trajectoryPath.transform;
			grenade.muzzlePoint = playerTransform;
			Vector3 playerVelocity = playerTransform.TransformDirection(0, 0, 1);
			Vector3 velocity = grenade.bulletSpeed * transform.forward + playerVelocity;
			trajectoryPath.Show(velocity, false, () => {
				if (GameplayHUD != null) {
					GameplayHUD.GrenadeTimer.Init(-1, null, 0.5f);
				}
			});
		}

		CurrentGunID = grenadeId;
		CanSwich = false;
		// The held gun is disabled until EndOfThrowGrenade re-enables it.
		current.DisableWeapon(DoubleGunHelper.Hand.Unknow, true);
	}

	IEnumerator ThrowGrenade(int currentId, int grenadeId, bool timeout)
	{
		yield return new WaitForSeconds(0);
		// Blocks the release stage of Update until EndOfThrowGrenade clears the flag.
		grenadeWasThrown = true;

		if (trajectoryPath != null) {
			trajectoryPath.Stop();
		}
		// After a timeout the timer has already ended, so it is stopped only on a manual release.
		if (GameplayHUD != null && !timeout) {
			GameplayHUD.GrenadeTimer.Stop(false);
		}
		yield return new WaitForSeconds(0);

		if (m_HeatAnimator != null) {
			m_HeatAnimator.SetTrigger("ThrowGranade");
		}

		bl_Gun grenade = allGuns[grenadeId];
		grenade.gameObject.SetActive(true);
		grenade.GrenadeFire(timeout);
		// Finishing the throw runs through the gun's endOfThrowGrenade callback, which hides the
		// trajectory and starts the restore.
		grenade.endOfThrowGrenade = () => {
			if (trajectoryPath != null) {
				trajectoryPath.Hide();
			}
			StartCoroutine(EndOfThrowGrenade(currentId, grenadeId));
		};
	}

	/// <summary>
	/// Waits SwichTime, then hides the grenade, re-enables the gun from before the throw, restores
	/// CurrentGunID and unlocks switching.
	/// </summary>
	IEnumerator EndOfThrowGrenade(int currentId, int grenadeId)
	{
		bl_Gun current = allGuns[currentId];
		bl_Gun grenade = allGuns[grenadeId];
		grenade.DisableWeapon(DoubleGunHelper.Hand.Unknow, true);
		yield return new WaitForSeconds(SwichTime);

		grenade.gameObject.SetActive(false);
		current.EnableWeapon(DoubleGunHelper.Hand.Unknow);
		CurrentGunID = currentId;
		CanSwich = true;
		grenadeWasThrown = false;
		current.CheckReloading();
	}

	[SerializeField]
	private EvmeTra.Game.Player.TrajectoryPath trajectoryPath;

	[SerializeField]
	private EvmeTra.Game.Player.PlayerSettingsStorage settingsStorage;

	[SerializeField]
	private EvmeTra.Game.Player.Slots slots;

	[SerializeField]
	private bl_PlayerSync playerSync;

	[SerializeField]
	private EvmeTra.Game.Player.Customization customization;

	/// <summary>
	/// Delay in seconds before the previous gun returns after a grenade throw; it also stands in
	/// for KnifeSwitchTime when there is no current gun.
	/// </summary>
	[SerializeField]
	private float SwichTime = 1.0f;

	/// <summary>
	/// Preview mode takes no input, keeps guns disabled and skips network publishing.
	/// </summary>
	[SerializeField]
	private bool isPreview;

	[SerializeField]
	private bool lightProbesOff;

	/// <summary>
	/// Replaced by LoadGuns whenever settings are found.
	/// </summary>
	[Space(5)]
	public List<GunInitSettings> settings = new List<GunInitSettings>();

	[Space(5)]
	public Transform animatorContainer;

	private Animator m_HeatAnimator;

	private Transform R_GunBodyContainer;
	private Transform R_GunBreechblockContainer;
	private Transform R_GunMagazineContainer;

	private Transform L_GunBodyContainer;
	private Transform L_GunBreechblockContainer;
	private Transform L_GunMagazineContainer;

	/// <summary>
	/// Default names; OnCharacterChanged swaps the right and left sets for the left-hand
	/// characters.
	/// </summary>
	private string R_GunBodyContainerName = "additional_facilities_test_R";
	private string R_GunBreechblockContainerName = "breechblock_test_R";
	private string R_GunMagazineContainerName = "magazine_test_R";

	[Space(5)]
	private string L_GunBodyContainerName = "additional_facilities_test_L";
	private string L_GunBreechblockContainerName = "breechblock_test_L";
	private string L_GunMagazineContainerName = "magazine_test_L";

	/// <summary>
	/// One instance per gun ID, created by LoadGuns.
	/// </summary>
	private Dictionary<int, bl_Gun> allGuns = new Dictionary<int, bl_Gun>();

	private bool isTutor = false;
	private bool gunActivated = false;
	/// <summary>
	/// False while a melee or grenade swap is running.
	/// </summary>
	private bool CanSwich = true;
	/// <summary>
	/// ID of the gun last equipped by TakeWeapon, or -1 before any.
	/// </summary>
	private int primaryGunId = -1;
	private string curCharacterName = string.Empty;

	[NonSerialized]
	public bool attackMelee = false;
	private bool grenadeTimeout = false;
	private bool grenadeWasThrown = false;
	[NonSerialized]
	public bool leftHandPrimaryGun = false;
	private bool isAVED = false;

	/// <summary>
	/// ID of the melee shown in the left hand, or -1 when there is none.
	/// </summary>
	[NonSerialized]
	public int useSaw = -1;

	private int tutorGunID = 15;
	private GamePlayHUDController gameplayHUD;
	private bl_GameManager gameManager;
	private PlayerControlsController playerControls;

	/// <summary>
	/// Seconds the grenade button has been held, and seconds of that spent over the button; the
	/// first is -1 after a hold has triggered.
	/// </summary>
	private float attackGrenadePressedTime = 0;
	private float attackGrenadeOverTime = 0;
}
