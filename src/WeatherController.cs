/*
 * Drives a one-way change from clear weather to rain. The master client picks a random delay in
 * Start, and Update counts it down and then advances three 0–1 progress values. lerp4 blends the
 * sky layer and fog colour and, past set thresholds, starts the rain and sun stages, which blend
 * fog density, light, sky tint and ambient colours. SetData and the buffered SyncWeather RPC carry
 * the timer and progress to other clients, while LateUpdate throttles the particle update that
 * scales the rain emitter with rain progress.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using CytaVan.Plugins.Analytics;
using UnityEngine.Audio;
using System;
using CytaVan.Core;
using EvmeTra.App;

	public class WeatherController : bl_PhotonHelper
	{
		public AnimationCurve CountParticleControlLine;

		/// <summary>
		/// Last particle count written to the emitter, so maxParticles is set only when the count
		/// changes.
		/// </summary>
		private int curCount;
		private int oldCount;

		public GameObject RainPrefab;
		private Transform _rainTransform;
		private float timerStart;

		private Color curColorFog;
		public Color targetColorFog;
		private float curDensityFog;
		public float targetDensityFog;

		public Renderer Sky;
		private Color curColorSky;
		public Color targetColorSky;

		public Light DirectionLight;
		private Color curColorSun;
		public Color targetColorSun;
		private float curIntensitySun;
		public float targetIntensitySun = 1.1f;

		/// <summary>
		/// Progress values from 0 to 1; lerp4 rises 0.005 per second (200 s), lerpRain 0.01 (100 s)
		/// and lerpSun 0.02 (50 s).
		/// </summary>
		private float lerp4 = 0;
		private float lerpSun = 0;
		private float lerpRain = 0;

		private ParticleSystem particleSystem;
		private ParticleSystemRenderer particleRender;
		private ParticleSystem.MainModule particleMain;

		private bool renderDisable = false;
		
		private bool rainStart;
		private bool sunStart;
		private Camera _camera;

		private Color startAmbientSkyColor = Color.white, curAmbientSkyColor;
		public Color targetAmbientSkyColor;
		
		private Color startFixShadowColor = Color.white, curFixShadowColor;
		public Color targetFixShadowColor;

		private const float updateTime = 0.05f;
		private float timer;
		
		private Quaternion RainRot;

		public int maxCountParticle = 500;

		void OnDisable()
		{
			// Reverses the keyword swap done in Awake.
			Shader.DisableKeyword("AMBIENTCOLOR_ON");
			Shader.EnableKeyword("AMBIENTCOLOR_OFF");
		}

		void Awake ()
		{
			Shader.DisableKeyword("AMBIENTCOLOR_OFF");
			Shader.EnableKeyword("AMBIENTCOLOR_ON");

			photonView.viewID = 666666;
		}

		/// <summary>
		/// A zero timer starts the transition on the next Update.
		/// </summary>
		public void StartNowEvent()
		{
			this.timerStart = 0;
		}

		void Start ()
		{
			var _rain = Instantiate(RainPrefab);
			_rainTransform = _rain.transform;
			
			// The scene's current values become the start points of the blends in Update.
			curIntensitySun = DirectionLight.intensity;
			curColorSun = DirectionLight.color;
			curColorSky = Sky.material.GetColor("_ColorTint");
			curColorFog = RenderSettings.fogColor;
			curDensityFog = RenderSettings.fogDensity;

			RenderSettings.ambientMode = AmbientMode.Trilight;
			// Trilight ambient keeps the old sky colour on the equator, while sky and ground start
			// from white and blend toward their targets with lerpSun.
			RenderSettings.ambientEquatorColor = RenderSettings.ambientSkyColor;
 
		
			startAmbientSkyColor = Color.white;
			startFixShadowColor = Color.white;

			RenderSettings.ambientSkyColor = startAmbientSkyColor;
			RenderSettings.ambientGroundColor = startFixShadowColor;

			particleRender = _rainTransform.GetComponentInChildren<ParticleSystemRenderer>();
			particleSystem = _rainTransform.GetComponentInChildren<ParticleSystem>();
			particleMain = particleSystem.main;
			
			if (PhotonNetwork.isMasterClient)
			{
				// Integer Range excludes the upper bound, so this gives 0–32. 0 (1 in 33) applies
				// a finished state at once; 16–32 wait 50–599 s; 1–15 wait 50–299 s.
				timerStart = UnityEngine.Random.Range(0, 33);

                if (this.timerStart == 0)
                {
                    this.SetData(0, 1, 1, 1);
                }
                else if (this.timerStart > 15)
                {
                    this.timerStart = UnityEngine.Random.Range(50, 600);
                }
                else
                {
                   this.timerStart = UnityEngine.Random.Range(50, 300);
                }
			}
		}

		/// <summary>
		/// Subtracting 0.005 keeps a value of 1 just below 1, so Update still runs each blend step
		/// once; that applies the final colours and sets rainStart and sunStart, which are not sent
		/// themselves. SetData(0,1,1,1) gives 0.995, and both stages begin on the first frame.
		/// </summary>
		public void SetData(float timerStart, float lerp4, float lerpSun, float lerpRain)
		{
			this.timerStart = timerStart;
			this.lerp4 = lerp4 - 0.005f;
			this.lerpSun = lerpSun - 0.005f;
			this.lerpRain = lerpRain - 0.005f;
		}

		public void Sync()
		{
			// AllBuffered also delivers the state to clients that join later.
			photonView.RPC("SyncWeather", PhotonTargets.AllBuffered, timerStart, lerp4, lerpSun, lerpRain);
		}

		[PunRPC]
		private void SyncWeather(float timerStart, float lerp4, float lerpSun, float lerpRain)
		{
			this.SetData(timerStart, lerp4, lerpSun, lerpRain);
		}

		void Update ()
		{
            if (this.timerStart > 0)
            {
                this.timerStart -= Time.deltaTime;
            }

            // Clamping to exactly 0 lets the == 0 test below start the transition.
            if (this.timerStart < 0)
            {
                this.timerStart = 0;
            }

            if (this.timerStart == 0)
            {
                this.timerStart = 0;

                if (this.lerp4 < 1)
                {
                    this.lerp4 += Time.deltaTime * 0.005f;
                    if (this.lerp4 > 1)
                    {
                        this.lerp4 = 1;
                    }

                    this.Sky.material.SetFloat("_Lerp_Layer_4", 1 - this.lerp4);

                    RenderSettings.fogColor = Color.Lerp(this.curColorFog, this.targetColorFog, this.lerp4);

                    // Rain starts once lerp4 passes 0.75 (150 s from 0), the sun stage once it
                    // passes 0.6 (120 s).
                    if (this.lerp4 > 0.75f)
                    {
                        rainStart = true;
                    }

                    if (this.lerp4 > 0.6f)
                    {
                        this.sunStart = true;
                    }
                }

                if (rainStart && this.lerpRain < 1)
                {
                    this.lerpRain += Time.deltaTime * 0.01f;
                    if (this.lerpRain > 1)
                    {
                        this.lerpRain = 1;
                    }

                    RenderSettings.fogDensity = Mathf.Lerp(this.curDensityFog, this.targetDensityFog, this.lerpRain);
                }

                if (this.sunStart && this.lerpSun < 1)
                {
                    this.lerpSun += Time.deltaTime * 0.02f;
                    if (this.lerpSun > 1)
                    {
                        this.lerpSun = 1;
                    }

                    this.DirectionLight.color = Color.Lerp(this.curColorSun, this.targetColorSun, this.lerpSun);
                    this.DirectionLight.intensity = Mathf.Lerp(this.curIntensitySun, this.targetIntensitySun, this.lerpSun);
                    this.Sky.material.SetColor("_ColorTint", Color.Lerp(this.curColorSky, this.targetColorSky, this.lerpSun));

				    curAmbientSkyColor = Color.Lerp(startAmbientSkyColor, targetAmbientSkyColor, lerpSun);
				    RenderSettings.ambientSkyColor = curAmbientSkyColor;

				    curFixShadowColor = Color.Lerp(startFixShadowColor, targetFixShadowColor, lerpSun);
				    RenderSettings.ambientGroundColor = curFixShadowColor;
                }
            }

            if (_camera == null)
            {
				_camera = EvmeTra.App.AppController.Instance.PlayerCamera;
                // Rain placement waits until the player camera exists.
                return;
            }

            if (rainStart)
            {
                _rainTransform.position = _camera.transform.position;

                RainRot = _camera.transform.rotation;
                RainRot.x = 0;
                RainRot.z = 0;
                _rainTransform.rotation = RainRot;
            }
		}

		void LateUpdate()
		{
			// Calls CustomFixedUpdate about every 0.05 s, 20 times per second, instead of every
			// frame.
			if (timer > 0f)
			{
				timer -= Time.deltaTime;
			}
			else
			{
				timer = updateTime;

				CustomFixedUpdate();
			}
		}

		void CustomFixedUpdate()
		{
			if (rainStart)
			{
				// With maxCountParticle 500, lerpRain 0.5 and a curve value of 0.8: 500 × 0.8 =
				// 400, lerped by 0.5 gives 200, and with a VFX limit of 1 maxParticles becomes
				// 210.
				curCount = (int)Mathf.Lerp(0f, maxCountParticle * CountParticleControlLine.Evaluate(lerpRain), lerpRain);

				if (!renderDisable && oldCount != curCount)
				{
					particleMain.maxParticles = (int) (curCount * QualityController.Instance.ParticleVFXLimit()) + 10;
					oldCount = curCount;
				}
			}
			// Until the rain starts curCount stays 0, so the first tick hides and pauses the
			// emitter; it plays again once the count is non-zero.
			if (curCount == 0)
				{
					if (!renderDisable)
					{
						particleRender.enabled = renderDisable;
						particleSystem.Pause(false);
						renderDisable = true;
					}
				}
				else if (renderDisable)
				{
					particleRender.enabled = renderDisable;
					particleSystem.Play(false);
					renderDisable = false;
				}

		}
	}
