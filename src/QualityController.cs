/*
 * A persistent singleton that picks the active quality template and pushes it into Unity's global
 * render settings and the current scene. OnCreate loads the QualityTemplateBase asset from
 * Resources and applies the saved choice through the DeviceQualitySettings setter. That setter
 * fetches a template, with 0 meaning detect from the device, then runs SetGlobalQualitySettings
 * and SetLocalQualitySettings in that order. Start restores the blood and post-effect toggles from
 * PlayerPrefs; these switch shader keywords and scene post effects. Other code reads the chosen
 * template through GetUseLight, GetPostFxLimit and ParticleVFXLimit.
 */
#region
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using UnityEngine;
using UnityEngine.Rendering;
#endregion

public class QualityController : DontDestroyMonoSingleton<QualityController>
{
	#region static-vars

	#region private static

	/// <summary>
	/// Scene that receives post-effect and scene-quality calls; it may be null, and both places
	/// that use it check for that.
	/// </summary>
	private SceneController curSceneController;


	/// <summary>
	/// Template currently applied; OnCreate starts it as an empty QualityTemplate so reads made
	/// before a template is chosen have an object to use.
	/// </summary>
	private QualityTemplate _curDevicePerforms;

	private QualityTemplateBase qualityTemplateBase;

	#endregion

	#endregion

	#region Variables

	/// <summary>
	/// Native resolution captured at creation, used to restore after an override and as the base
	/// for the half-resolution high-DPI case.
	/// </summary>
	private Vector2 _defaultScreenResolution;

	/// <summary>
	/// True while the screen runs at a resolution other than the captured default, so the next
	/// apply knows to restore it.
	/// </summary>
	private bool ApplyCustomResolution;


	#region

	private bool useGlobalPostFx;

	private bool useGlobalBlood;
	/// <summary>
	/// Last template value seen by ParticleVFXLimit(), so the cached fraction is recomputed only
	/// when it differs.
	/// </summary>
	private byte oldParticleVFXLimit;

	private float curParticleVFXLimit;

	#endregion

	private const byte defaulShadowDistance = 20;
	private const byte defaulPixelLightCount = 1;

	#endregion

	#region public

	public SceneController CurSceneController
	{
		set { curSceneController = value; }
	}

	public bool UseGlobalPostFx
	{
		get { return useGlobalPostFx; }
		set
		{
			useGlobalPostFx = value;

			// Stored as 1 or 0 under the key that Start reads back.
			PlayerPrefs.SetInt("SettingsPostFx", useGlobalPostFx ? 1 : 0);
			if (curSceneController != null)
			{
				if (useGlobalPostFx)
				{
					curSceneController.PostFxEnable();
				}
				else
				{
					curSceneController.PostFxDisable();
				}
			}
		}
	}

	public bool UseGlobalBlood
	{
		get { return useGlobalBlood; }
		set
		{
			useGlobalBlood = value;

			PlayerPrefs.SetInt("SettingsBlood", useGlobalBlood ? 1 : 0);
			// Keywords switch only when the template supports decals; otherwise the choice is
			// saved but the keywords stay as SetShaderQuality left them.
			if (_curDevicePerforms.DecalSupport > 0)
				if (useGlobalBlood)
				{
					Shader.DisableKeyword("DECAL_OFF");
					Shader.EnableKeyword("DECAL_ON");
				}
				else
				{
					Shader.DisableKeyword("DECAL_ON");
					Shader.EnableKeyword("DECAL_OFF");
				}
		}
	}

	public bool UseDecal
	{
		get
		{
			if (_curDevicePerforms.DecalSupport == 0) return false;

			return true;
		}
	}

	#endregion

	private void Start()
	{
		// With no saved preference, blood defaults to on and post effects to off. Going through
		// the setters applies keywords and scene state, not just the fields.
		UseGlobalBlood = PlayerPrefs.GetInt("SettingsBlood", 1) == 1 ? true : false;
		UseGlobalPostFx = PlayerPrefs.GetInt("SettingsPostFx", 0) == 1 ? true : false;
	}

	protected override void OnCreate()
	{
		base.OnCreate();

		_curDevicePerforms = new QualityTemplate();

		_defaultScreenResolution.x = Screen.currentResolution.width;
		_defaultScreenResolution.y = Screen.currentResolution.height;

		// Pins the graphics tier before any template is applied.
		Graphics.activeTier = GraphicsTier.Tier1;

		// If the asset is missing an alert is shown, and the property below falls back to an empty
		// template and index 0.
		qualityTemplateBase = Resources.Load<QualityTemplateBase>("QualityTemplates");
		if (qualityTemplateBase == null)
		{
			PlatformUtil.ShowAlert(string.Empty, "The game files have been corrupted or not fully downloaded.");
		}

		// Applies the saved choice through the setter, so settings are live once creation ends; 0
		// means automatic or never saved.
		DeviceQualitySettings = (byte)PlayerPrefs.GetInt("SettingsDeviceQuality", 0);
	}

	/// <summary>
	/// Get returns the template index from the base, where 0 means automatic. Set chooses a
	/// template (0 detects from the device, any other value is an indexID), saves the choice and
	/// applies global settings, then scene settings.
	/// </summary>
	public byte DeviceQualitySettings
	{
		get
		{
			if (qualityTemplateBase == null) 
			{
				UnityEngine.Debug.LogWarning("qualityTemplateBase == null");
				return 0;
			}
			// Setting 0 stores 0 in PlayerPrefs, so the next GetIndexTemplates call returns 0 and
			// the byte cast below never sees a negative value.
			if (qualityTemplateBase.GetIndexTemplates() < 0) 
			{
				UnityEngine.Debug.LogWarning("GetIndexTemplates < 0)");
				DeviceQualitySettings = 0;
			}

			return (byte)qualityTemplateBase.GetIndexTemplates();
		}
		set
		{
			if (qualityTemplateBase != null)
			{
				if (value == 0)
				{
					_curDevicePerforms = qualityTemplateBase.GetQualityTemplat();
				}
				else
				{
					_curDevicePerforms = qualityTemplateBase.GetCurQualityTemplat(value);
				}
			}
			else
			{
				_curDevicePerforms = new QualityTemplate();
			}

			PlayerPrefs.SetInt("SettingsDeviceQuality", value);
			SetGlobalQualitySettings();
			SetLocalQualitySettings();
		}
	}

	public QualityTemplate GetDevicePerforms()
	{
		return _curDevicePerforms;
	}

	/// <summary>
	/// Если ЛОШАРА то вернет false
	/// </summary>
	public bool GetUseLight()
	{
		if (_curDevicePerforms.LightPassSupport == 1) return true;

		return false;
	}

	public byte GetPostFxLimit()
	{
		// Inverts the template's PostFXLimit: 0 gives 3 and 3 gives 0.
		return (byte)(3 - _curDevicePerforms.PostFXLimit);
	}

	/// <summary>
	/// Ограничивает создание партиклов
	/// Вернет 0-1f
	/// </summary>
	public float ParticleVFXLimit()
	{
		// A template limit of 2 yields 2 / 4 = 0.5; the division is skipped while the limit is
		// unchanged.
		if (oldParticleVFXLimit != _curDevicePerforms.ParticleVFXLimit)
		{
			oldParticleVFXLimit = _curDevicePerforms.ParticleVFXLimit;
			curParticleVFXLimit = _curDevicePerforms.ParticleVFXLimit		/ 4f;
			return curParticleVFXLimit;
		}
		else
		{
			return curParticleVFXLimit;
		}
	}


	/// <summary>
	/// Returns the battle rate while a player camera exists and the menu rate otherwise, so the
	/// result depends on when SetFrameRate is called.
	/// </summary>
	private byte GetFrameRate()
	{
		if (AppController.Instance.PlayerCamera != null)
		{
			return (byte)_curDevicePerforms.TargetFrameRateBattle.GetHashCode();
		}
		else
		{
			return (byte)_curDevicePerforms.TargetFrameRateMenu.GetHashCode();
		}
	}

	public void SetFrameRate()
	{
		Application.targetFrameRate = GetFrameRate();
	}

	/// <summary>
	/// Применяем настройки графики для всего проекта
	/// </summary>
	private void SetGlobalQualitySettings()
	{
		SetFrameRate();

		QualitySettings.anisotropicFiltering = _curDevicePerforms.AnisotropicFilter;
		QualitySettings.pixelLightCount = _curDevicePerforms.PixelLightCount;
		QualitySettings.shadowResolution = _curDevicePerforms.ShadowRes;

		QualitySettings.shadowDistance = _curDevicePerforms.ShadowDistance;

		// Shadows are disabled when the distance is zero or the shader quality value is under 250;
		// otherwise they are limited to hard shadows.
		if (QualitySettings.shadowDistance == 0 || _curDevicePerforms.ShadersQuality.GetHashCode() < 250)
		{
			QualitySettings.shadows = ShadowQuality.Disable;
			QualitySettings.shadowDistance = 0F;
		}
		else
		{
			QualitySettings.shadows = ShadowQuality.HardOnly;
		}

		#region @MasterTextureMaterialsLimit: settings

		// Converts the template level to Unity's mip skip count. Level 4 gives masterTextureLimit
		// 0 (full size); on GPUs reporting under 256 MB the level drops to 3, giving 1, which
		// halves texture size.
		byte textureLimit = _curDevicePerforms.TextureLimit;

		if ((byte)textureLimit < 4) textureLimit = 4;

		if (SystemInfo.graphicsMemorySize < 256 && textureLimit > 3)
		{
			textureLimit = 3;
		}

		QualitySettings.masterTextureLimit = 4 - textureLimit;

		// An explicit override wins; without one, an earlier custom resolution is undone by
		// restoring the captured default.
		if (_curDevicePerforms.OverrideScreenResolution != Vector2.zero)
		{
			Screen.SetResolution((int)_curDevicePerforms.OverrideScreenResolution.x, (int)_curDevicePerforms.OverrideScreenResolution.y, true);
			ApplyCustomResolution = true;
		}
        else if (ApplyCustomResolution)
        {
            Screen.SetResolution((int) _defaultScreenResolution.x, (int) _defaultScreenResolution.y, true);
            ApplyCustomResolution = false;
        }

        int IndexTemplates = 0;

		if (qualityTemplateBase != null)
		{
			IndexTemplates = qualityTemplateBase.GetIndexTemplates();
		}
		
		// && binds tighter than ||, so the two groups differ only in the index test. With no
		// override active and a screen above 400 dpi, index 0 or 1 renders at half the captured
		// resolution, e.g. 2560x1440 becomes 1280x720.
		if (
			ApplyCustomResolution == false &&
			_curDevicePerforms.OverrideScreenResolution == Vector2.zero &&
			IndexTemplates == 0 &&
			Screen.dpi > 400 ||
			ApplyCustomResolution == false &&
			_curDevicePerforms.OverrideScreenResolution == Vector2.zero &&
			IndexTemplates == 1 &&
			Screen.dpi > 400)
		{
			Screen.SetResolution((int)(_defaultScreenResolution.x * 0.5f), (int)(_defaultScreenResolution.y * 0.5f), true);
			ApplyCustomResolution = true;
		}

		#endregion

		#region @ProcessorFrequencyMinLimits: settings


		// Extra limits apply only in automatic mode: CPUs under 2000 MHz lose shadows, and under
		// 1800 MHz both cached particle values are reset to 0.
		if (IndexTemplates == 0)
		{
			if (SystemInfo.processorFrequency < 2000 || _curDevicePerforms.ShadersQuality.GetHashCode() < 250)
			{
				QualitySettings.shadowDistance = 0F;
				QualitySettings.shadows = ShadowQuality.Disable;
			}

			if (SystemInfo.processorFrequency < 1800)
			{
				oldParticleVFXLimit = 0;
				curParticleVFXLimit = 0;
			}


		}

		#endregion





		SetShaderQuality();

		// The template's LodBias is added to a base of 1.5.
		QualitySettings.lodBias = 1.5f + _curDevicePerforms.LodBias;

		AppController.Instance.ResetCanvasBounds();
	}


	private void SetLocalQualitySettings()
	{
		if (curSceneController != null) curSceneController.SetSceneQualitySettings();
	}

	private void SetShaderQuality()
	{
		#region Decal
		// Without decal support DECAL_OFF is forced. With support, keywords change here only when
		// blood is on; otherwise they keep the state UseGlobalBlood last set.
		if (_curDevicePerforms.DecalSupport == 0)
		{
			Shader.DisableKeyword("DECAL_ON");
			Shader.EnableKeyword("DECAL_OFF");
		}
		else if (UseGlobalBlood)
		{
			Shader.DisableKeyword("DECAL_OFF");
			Shader.EnableKeyword("DECAL_ON");
		}
		#endregion

		int shadersQuality = _curDevicePerforms.ShadersQuality.GetHashCode();

		//Лимит качества шейдера не должонен быть ниже 150
		if (shadersQuality < 150) shadersQuality = 150;

		// Unity skips shader subshaders above this LOD; the same value then selects which variant
		// collections get warmed.
		Shader.globalMaximumLOD = shadersQuality;

		if (qualityTemplateBase != null)
		{
			qualityTemplateBase.SetVariantShader(shadersQuality);
		}
	}


}
