/*
 * Runs a scripted tutorial scene as a state machine. Awake and Start stash the player's aim
 * settings, load the default loadout, black out the screen and start the intro video. Update then
 * waits for a spawned player, mutes it and advances _cutScenePart from Part_0 to Part_3. Each part
 * is entered once, guarded by the capitalised Part_ flags, and starts a coroutine that shows
 * hints, joysticks, buttons and target markers. Update itself checks the conditions that lead to
 * the next part, such as the distance to a marker or both targets being gone. _oldPart records
 * where to resume if the player object is lost and found again, and the last part fades out,
 * leaves the room and stores the completion flag.
 */
using CytaVan.Core;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using EvmeTra.App;
using EvmeTra.UI.Camera;
using EvmeTra.UI.Common.Settings;
using BehaviorDesigner.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

    public class CutScene_Tutor : MonoBehaviour
    {
        public PlayVideoClip ASZone;
        public float EndTimeIntroClip = 30.0f;
        [Space(5)]
        public CutScenePart _cutScenePart;
        /// <summary>
        /// Once-only guards: each is set when Update starts the matching part coroutine, so that
        /// coroutine is not started again on later frames.
        /// </summary>
        bool Part_0, Part_1, Part_2, Part_3;
        [Space(5)]
        public SettingsView settingsView;
        [Space(5)]
        public bl_GameManager gameManager;
        bl_RoomMenu roomMenu;
        [Space(5)]
        public Camera GUICamera;

        bool curAutoAim;
        bool curAutoAttack;
        int tutorialComplete;
        /// <summary>
        /// Set by the part coroutines themselves; part_0 also lets the Part_0 wait loops break
        /// early, and part_1 lets Update start testing the distance to the first marker.
        /// </summary>
        bool part_0, part_1, part_2, part_3;

        public enum CutScenePart
        {
            Part_WeitPlayer,
            Part_0,
            Part_1,
            Part_2,
            Part_3
        }

        #region Air And Ground
        [Serializable]
        public class part_Base_Source
        {
            public LandingSpotController LandingSpotScene;
            public bl_Crosshair Crosshair;
            public OnScreenTargetCanvas target1;
            public OnScreenTargetCanvas target2;
            public OffScreenTargetCanvas target0;
            public GameObject BaseTargetGlow;
            public GameObject PlayerControlPanel;
            public Camera PlayerControlCamera;
            public UnityStandardAssets.CrossPlatformInput.LeftTouchPad PlayerControlJoystick_Left;
            public TouchControlsKit.TCKTouchpad PlayerControlJoystick_Right;
            public List<Button> PlayerControlButton = new List<Button>() { };
            public SkinnedMeshManager BannetDecal;
            public SkinnedMeshRenderer BannetMesh;
            public Mesh Mesh;
            public PerRendererData BannetTatoo;
            public GameObject GameHUD;
            public GameObject GameAIM;
            public GameObject GameHUD_Weapons;
            public GameObject ResultPanel;
            public Animator TopHint;
            public LocalizationTextUI TopHintText;
            public CameraFade FadeWhite;
            public CameraFade FadeBlack;
            public GameObject Endscreen;
            public GameObject MoveHelp;
            public GameObject RotationHelp;
            public GameObject ShowDevice;
            /// <summary>
            /// Part that Update resumes at after finding the player again; it starts at Part_0 and
            /// becomes Part_2 once the first marker is reached, so a respawn does not replay the
            /// movement lessons.
            /// </summary>
            public CutScenePart _oldPart = CutScenePart.Part_0;


        }
        #endregion


        #region Part_0
        [Serializable]
        public class part0_Source
        {
        public Transform StartRoom_NextLevelPoint_Temp;
        public Transform MoveTarget_01;
        public Transform[] SpawnPoint;
            [TextArea]
            public string CurTopHint;
        }
        #endregion
        #region Part_1
        [Serializable]
        public class part1_Source
        {
            [TextArea]
            public string CurTopHint;
        }
        #endregion
        #region Part_2
        [Serializable]
        public class part2_Source
        {
            [TextArea]
            public string CurTopHint;
            [Space(5)]
            public GameObject[] GranateHelp;
            public Transform target1;
            public Transform target2;


        }
        #endregion
        #region Part_3
        [Serializable]
        public class part3_Source
        {
            public Transform wireFramePos;
            public Transform playerSpawn;
            [Space]
            public GameObject Bot;
            public Transform[] BotSpawnPoints;
            public GameObject BotSpawn;
            public bl_PlayerAnimator BotAnimator;
            [Space(5)]
            public Animation cutScene_01;
            public Transform cutScenePoint;
            [Space(5)]
            [TextArea]
            public string CurTopHint;

            [Space(5)]
            public GameObject target;
            public float TimeUpdate = 20.0f;
            public float _timeUpdate = 20.0f;
        }
        #endregion

        [Space]
        public part_Base_Source Part_Source;
        public part0_Source Part0_Source;
        public part1_Source Part1_Source;
        public part2_Source Part2_Source;
        public part3_Source Part3_Source;

        /// <summary>
        /// Set by any RotationHelp call; _part_0_start does not leave its turning step until this
        /// is true.
        /// </summary>
        bool useRotation;
        public GameObject Player;

        public bl_PlayerMovement m_movement;
        bl_GunManager m_gunManager;
        public Animator m_movementAnimator;
        AudioSource[] playerAudioSources;
        public AudioSource MusicSource;
        public Color CurColor;

        void Awake()
        {
			EvmeTra.App.AppController.Instance.Model.InputSettings.IsTournament = false;
			// The player's own values are kept here so OnDestroy can switch off again what the
			// tutorial forces on.
			curAutoAim = EvmeTra.App.AppController.Instance.Model.InputSettings.AutoAim;
			curAutoAttack = EvmeTra.App.AppController.Instance.Model.InputSettings.AutoAttack;

			tutorialComplete = PlayerPrefs.GetInt("TutorialComplete", 0);

			// The tutorial plays with the starting loadout; the player's own settings wait in
			// oldPlayerSettings.
			PlayFabManager.Instance.PlayFabStore.LoadDefaultPlayerSettings();

			// Type 0 selects the black fade; with an infinite hold the screen stays black until
			// _part_0_start calls the fade again.
			StartCoroutine(FadeIn(0f, 0f, float.PositiveInfinity, 0f, (byte)0));

			if (gameManager != null)
            {
                roomMenu = gameManager.GetComponent<bl_RoomMenu>();	
                gameManager.BotCanSpawn = false;
            }

			tutorialComplete = 0;

			if (tutorialComplete == 0)
			{
				var tutorialVideo = ASZone.GetComponent<PlayVideoClip>();
				if (tutorialVideo != null)
				{
					// Gives the video component a reference to this controller before starting the
					// clip.
					tutorialVideo.Tutor = this;
					tutorialVideo.OnStart();
				}

				// The GUI camera stays off while the intro plays; AfterStart or OnFinishIntro turn
				// it on.
				GUICamera.enabled = false;
			}
			else
			{
				roomMenu.AllowSpawnPlayer = true;
				Part_Source.ShowDevice.SetActive(true);
				StartCoroutine(MusicSourcePlay(1f));

				ASZone.gameObject.SetActive(false);
			}

			// Forced on for the tutorial; OnDestroy restores the earlier state from curAutoAim and
			// curAutoAttack.
			settingsView.AutoAim_On();
			settingsView.AutoAttack_On();
		}

		void Start()
		{
			Part_Source.PlayerControlCamera.enabled = false;
			Part_Source.GameAIM.SetActive(false);
			Part_Source.BaseTargetGlow.SetActive(false);

			// Collects every Button under the control panel so AfterStart and ButtomUI can toggle
			// them, ButtomUI matching them by name.
			Part_Source.PlayerControlButton.AddRange(Part_Source.PlayerControlPanel.GetComponentsInChildren<Button>());

			Part_Source.PlayerControlJoystick_Left.gameObject.SetActive(false);
			Part_Source.PlayerControlJoystick_Right.gameObject.SetActive(false);

			// Assigns a private copy of the mesh so decal work on it leaves the shared asset
			// untouched; OnDestroy destroys this copy.
			Part_Source.BannetMesh.sharedMesh = Instantiate(Part_Source.Mesh);
			Part_Source.BannetDecal.AddSkinnedMeshes(Part_Source.BannetMesh, Part_Source.BannetTatoo, Part_Source.Mesh.vertexCount);
			Part_Source.BannetTatoo.SetMeshRender = Part_Source.BannetMesh;
			Part_Source.BannetTatoo.DataVector = new Vector4(1, 1, 0.05f, 0.05f);
			Part_Source.BannetMesh.quality = SkinQuality.Bone4;

			settingsView.AutoAim_On();
			settingsView.AutoAttack_On();

			StartCoroutine(AfterStart(EndTimeIntroClip));
		}

		void OnDestroy()
		{
			// Switched back off only if they were off before the tutorial; players who had them on
			// keep them on.
			if (!curAutoAim)
				settingsView.AutoAim_Off();

			if (!curAutoAttack)
				settingsView.AutoAttack_Off();

			if (Part_Source.BannetMesh.sharedMesh != null)
				Destroy(Part_Source.BannetMesh.sharedMesh);
		}

		/// <summary>
		/// Ends the intro: lets the player spawn, hides the video zone (Update runs no part while
		/// it is active) and starts the music after 2 s.
		/// </summary>
		public void OnFinishIntro()
		{
			roomMenu.AllowSpawnPlayer = true;

			RenderSettings.fog = false;
			RenderSettings.fog = true;

			GUICamera.enabled = true;

			ASZone.gameObject.SetActive(false);

			StartCoroutine(MusicSourcePlay(2f));

			Part_Source.ShowDevice.SetActive(true);
		}


		#region STARTCoroutine
		IEnumerator AfterStart(float t)
		{
			yield return null;

			for (int i = 0; i < Part_Source.PlayerControlButton.Count; i++)
				Part_Source.PlayerControlButton[i].gameObject.SetActive(false);

			Part_Source.GameHUD_Weapons.SetActive(false);
			Part_Source.ResultPanel.SetActive(false);

			if (tutorialComplete == 0)
			{
				// With the flag at 0 the cameras wait the full intro length (EndTimeIntroClip, 30
				// s by default) before turning on.
				yield return new WaitForSeconds(t);
			}
			else
			{
				yield return null;
			}

			GUICamera.enabled = true;

			Part_Source.PlayerControlCamera.enabled = true;
		}

		/// <summary>
		/// Shows or replaces the top hint. If the hint is hidden it is shown at once with curHint
		/// and t is ignored. Otherwise, after t seconds, an empty key plays "Ending" and hides the
		/// hint 1.5 s later, and any other key plays "Switch" and swaps the text 0.4 s later.
		/// </summary>
		IEnumerator TopHint(float t, string curHint)
		{
			if (!Part_Source.TopHint.gameObject.activeSelf)
			{
				Part_Source.TopHint.gameObject.SetActive(true);
				Part_Source.TopHintText.LocalizationKey = curHint;
				yield break;
			}

			yield return new WaitForSeconds(t);

			if (curHint == string.Empty)
			{
				Part_Source.TopHint.SetTrigger("Ending");

				yield return new WaitForSeconds(1.5f);
				Part_Source.TopHint.gameObject.SetActive(false);
			}
			else
			{
				Part_Source.TopHint.SetTrigger("Switch");

				yield return new WaitForSeconds(0.4f);
				Part_Source.TopHintText.LocalizationKey = curHint;
			}
		}

		/// <summary>
		/// Shows or hides one control button by name after weit seconds. The loop stops at the
		/// first button whose name matches; when showing a non-help button, every button visited up
		/// to the match has LookAtMe cleared, and isHelp sets LookAtMe on the match. With "All"
		/// every button not named btnMedikit is set to state.
		/// </summary>
		IEnumerator ButtomUI(float weit, string btnName, bool state, bool isHelp)
		{
			yield return new WaitForSeconds(weit);
			for (int i = 0; i < Part_Source.PlayerControlButton.Count; i++)
			{
				if (state && !isHelp)
					Part_Source.PlayerControlButton[i].GetComponent<Animator>().SetBool("LookAtMe", false);

				if (Part_Source.PlayerControlButton[i].name == btnName)
				{
					Part_Source.PlayerControlButton[i].gameObject.SetActive(state);

					if (isHelp)
						Part_Source.PlayerControlButton[i].GetComponent<Animator>().SetBool("LookAtMe", true);

					break;
				}
				else
				{
					if (btnName == "All" && Part_Source.PlayerControlButton[i].name != "btnMedikit")
					{
						Part_Source.PlayerControlButton[i].gameObject.SetActive(state);
					}

					continue;
				}
			}
		}

		/// <summary>
		/// typeColor 1 picks the white fade and any other value the black one; FadeOut below runs
		/// the same steps.
		/// </summary>
		IEnumerator FadeIn(float weit, float timeIn, float weitFadeOn, float timeOut, byte typeColor)
		{
			yield return new WaitForSeconds(weit);
			//Color
			if (typeColor == 1)
			{
				Part_Source.FadeWhite.StartFade(timeIn, weitFadeOn, timeOut);
			}
			else
			{
				Part_Source.FadeBlack.StartFade(timeIn, weitFadeOn, timeOut);
			}
		}
		IEnumerator FadeOut(float weit, float timeIn, float weitFadeOn, float timeOut, byte typeColor)
		{
			yield return new WaitForSeconds(weit);
			//Color
			if (typeColor == 1)
			{
				Part_Source.FadeWhite.StartFade(timeIn, weitFadeOn, timeOut);
			}
			else
			{
				Part_Source.FadeBlack.StartFade(timeIn, weitFadeOn, timeOut);
			}
		}

		IEnumerator MusicSourcePlay(float weit = 0)
		{
			yield return new WaitForSeconds(weit);

			MusicSource.Play();
		}

		/// <summary>
		/// Ignored in Part_2 and Part_3, where _part_2_start has already switched this help off.
		/// </summary>
		public void MoveHelp(bool state)
		{
			if (_cutScenePart == CutScenePart.Part_2 || _cutScenePart == CutScenePart.Part_3)
				return;

			Part_Source.MoveHelp.SetActive(state);
		}

		/// <summary>
		/// Ignored only in Part_3. Any other call, even with false, sets useRotation, which
		/// releases the turning step in _part_0_start.
		/// </summary>
		public void RotationHelp(bool state)
		{
			if (_cutScenePart == CutScenePart.Part_3)
				return;

			Part_Source.RotationHelp.SetActive(state);
			useRotation = true;
		}

		/// <summary>
		/// Hiding the device object ends the first wait loop in _part_0_start.
		/// </summary>
		public void HideDivice()
		{
			Part_Source.ShowDevice.SetActive(false);
		}
		#endregion

		#region Part_0
		/// <summary>
		/// Teaches looking and moving: lifts the black screen, waits until the device is hidden,
		/// restores the sound that Update muted, enables the right joystick, and waits until the
		/// player has turned toward the first marker before enabling movement and moving on to
		/// Part_1.
		/// </summary>
		IEnumerator _part_0_start(float t)
		{
			yield return new WaitForSeconds(t);

			StartCoroutine(FadeOut(0f, 0f, 0f, 1f, (byte)0));
			while (Part_Source.ShowDevice.activeSelf)
			{
				// Waiting Time.deltaTime seconds resumes about once per frame; part_0 lets a
				// finished run break out.
				yield return new WaitForSeconds(Time.deltaTime);
				if (part_0)
					break;
			}

			Part_Source.BaseTargetGlow.transform.position = Part0_Source.MoveTarget_01.position;

			//возвращаем звук
			for (int i = 0; i < playerAudioSources.Length; i++)
			{
				playerAudioSources[i].volume = 1;
			}
			yield return new WaitForSeconds(1f);
			StartCoroutine(TopHint(0f, Part0_Source.CurTopHint));

			Part_Source.PlayerControlJoystick_Right.gameObject.SetActive(true);
			Part_Source.PlayerControlJoystick_Right.enabled = true;

			Part_Source.RotationHelp.SetActive(true);

			yield return new WaitForSeconds(1.0f);

			Part_Source.target0.SwitchTarget(Part_Source.BaseTargetGlow.transform);

			// The vector points from the marker to the player, so an angle of at least 120° means
			// the camera looks within 60° of the marker; facing the marker directly gives 180° and
			// ends the loop once useRotation is set.
			while ((!useRotation) || (Vector3.Angle(AppController.Instance.PlayerCamera.transform.forward, m_movement.transform.position - Part0_Source.MoveTarget_01.position) < 120f))
			{
				yield return new WaitForSeconds(Time.deltaTime);
				if (part_0)
					break;
			}
			yield return new WaitForSeconds(0.5f);

			Part_Source.BaseTargetGlow.SetActive(true);

			//показ джойстика
			Part_Source.PlayerControlJoystick_Left.gameObject.SetActive(true);
			Part_Source.GameAIM.SetActive(true);
			//включение джойстика
			Part_Source.PlayerControlJoystick_Left.enabled = true;
			//включаем помошника 
			Part_Source.MoveHelp.SetActive(true);

			part_0 = true;

			yield return new WaitForSeconds(0.5f);
			// Update sees Part_1 on its next frame and starts _part_1_start.
			_cutScenePart = CutScenePart.Part_1;
		}
		#endregion

		#region Part_1
		/// <summary>
		/// Points the on-screen marker at the glow; the arrival check runs in Update once part_1 is
		/// set.
		/// </summary>
		IEnumerator _part_1_start(float t)
		{
			Part_Source.BaseTargetGlow.SetActive(true);
			StartCoroutine(TopHint(0f, Part1_Source.CurTopHint));

			yield return new WaitForSeconds(0.2f);

			Part_Source.target1.SwitchTarget(Part_Source.BaseTargetGlow.transform);

			part_1 = true;

		}
		#endregion

		#region Part_2
		/// <summary>
		/// Clears the movement helpers and markers, then shows the weapon HUD and marks the two
		/// shooting targets 1.3 units above their pivots; Update moves to Part_3 when both are
		/// destroyed.
		/// </summary>
		IEnumerator _part_2_start(float t)
		{
			//выключаем помошников на движения и повороты
			Part_Source.RotationHelp.SetActive(false);
			Part_Source.MoveHelp.SetActive(false);

			//убираем отображение цели
			Part_Source.target1.SwitchTarget(null);
			Part_Source.target0.SwitchTarget(null);

			yield return new WaitForSeconds(t);
			Part_Source.BaseTargetGlow.SetActive(false);

			StartCoroutine(TopHint(1f, Part2_Source.CurTopHint));

			Part_Source.PlayerControlJoystick_Left.enabled = true;
			Part_Source.PlayerControlJoystick_Right.enabled = true;


			yield return new WaitForSeconds(0.5f);
			//показываем интерфейс игрока 
			bl_EventHandler.ShowPlayerWeaponEvent();
			Part_Source.GameHUD_Weapons.SetActive(true);

			// Movement is locked while the player aims at the targets; only the right joystick
			// stays enabled.
			Part_Source.PlayerControlJoystick_Left.enabled = false;

			yield return new WaitForSeconds(0.5f);
			Part_Source.target1.SetOffset(Vector3.up * 1.3f);
			Part_Source.target2.SetOffset(Vector3.up * 1.3f);

			Part_Source.target1.SwitchTarget(Part2_Source.target1);
			Part_Source.target2.SwitchTarget(Part2_Source.target2);

			Part_Source.RotationHelp.SetActive(true);


			part_2 = true;

		}
		#endregion

		#region Part_3
		/// <summary>
		/// Hides the hint, waits t (2.5 s from Update), fades to black with an infinite hold,
		/// disables the gun and hides the controls, then 1.5 s later leaves the room, stores
		/// TutorialComplete = 1 and reports it.
		/// </summary>
		IEnumerator _part_3_start(float t)
		{
			StartCoroutine(TopHint(0f, string.Empty));

			Part_Source.RotationHelp.SetActive(false);

			yield return new WaitForSeconds(t);

			StartCoroutine(FadeIn(0f, 1.0f, float.PositiveInfinity, 0f, (byte)0));

			if (m_gunManager != null)
				m_gunManager.GunActivated = false;

			StartCoroutine(ButtomUI(0f, "All", false, false));

			yield return new WaitForSeconds(1.5f);

			PhotonNetwork.playerName = " ";

			roomMenu.LeftOfRoom();

			PlayerPrefs.SetInt("TutorialComplete", 1);

			AnalyticsManager.Instance.TrackTutorialComplete();
		}
		#endregion

		void Update()
		{
			// Runs until a player is found, and again whenever the player object is destroyed,
			// since the Unity null check then passes and the state is reset to _oldPart.
			if (_cutScenePart == CutScenePart.Part_WeitPlayer || m_movement == null)
			{
				if (AppController.Instance.PlayerCamera != null)
				{
					m_movement = FindObjectOfType<bl_PlayerMovement>();
					m_gunManager = m_movement.GetComponentInChildren<bl_GunManager>();
					m_movementAnimator = m_movement.transform.GetComponentInChildren<Animator>();
					playerAudioSources = m_movement.GetComponentsInChildren<AudioSource>();
					for (int i = 0; i < playerAudioSources.Length; i++)
					{
						// Muted until _part_0_start restores the volume.
						playerAudioSources[i].volume = 0;
					}
					_cutScenePart = Part_Source._oldPart;
				}
			}

			// Nothing advances while the intro video zone is still active.
			if (m_movement == null || ASZone.gameObject.activeSelf)
				return;

			if (_cutScenePart == CutScenePart.Part_0
			 && !Part_0)
			{
				Part_0 = true;
				StartCoroutine(_part_0_start(0f));
			}

			if (_cutScenePart == CutScenePart.Part_1)
			{
				if (!Part_1)
				{
					Part_1 = true;
					StartCoroutine(_part_1_start(0f));
				}

				if (part_1 && m_movement != null)
				{
					// Arrival radius is 1.5 units; saving the part in _oldPart makes a player who
					// is found again resume here.
					if((m_movement.transform.position - Part0_Source.MoveTarget_01.position).magnitude < 1.5f)
					{
						_cutScenePart = CutScenePart.Part_2;

						Part_Source._oldPart = _cutScenePart;
					}
				}
					
				// MoveHelp is hidden by scaling it to zero while the off-screen marker image
				// shows, so the two are not on screen together.
				if(Part_Source.target0.GetComponent<Image>().enabled)
				{
					Part_Source.MoveHelp.transform.localScale = Vector3.zero;
				}
				else
				{
					Part_Source.MoveHelp.transform.localScale = Vector3.one;
				}
			}

			if (_cutScenePart == CutScenePart.Part_2)
			{
				if (!Part_2)
				{
					Part_2 = true;
					StartCoroutine(_part_2_start(0f));
				}

				if(Part_Source.Crosshair != null && Part_Source.Crosshair.Target != null)
				{
					// Clearing the reference makes the scare happen only on the first frame the
					// crosshair has a target.
					Part_Source.Crosshair = null;

					Part_Source.LandingSpotScene.ScareAll(0.1f, 0.3f);
				}

				// Destroyed Unity objects compare equal to null, so this becomes true once both
				// targets are gone.
				if (Part2_Source.target1 == null && Part2_Source.target2 == null)
				{
					_cutScenePart = CutScenePart.Part_3;
				}

			}

			if (_cutScenePart == CutScenePart.Part_3
			 && !Part_3)
			{
				Part_3 = true;
				StartCoroutine(_part_3_start(2.5f));
			}
		}
	}
