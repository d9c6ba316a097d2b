/*
 * A ScriptableObject asset, loaded by QualityController, that holds the quality templates, the
 * device-to-template tables and the shader variant collections. GetQualityTemplat resolves the
 * running Android model through custom entries, then model lists, then the CPU-based default.
 * GetCurQualityTemplat looks a template up by indexID and records that index, which
 * GetIndexTemplates reports unless the saved setting is automatic. SetVariantShader warms shader
 * variants for the chosen LOD.
 */
using UnityEngine;

public class QualityTemplateBase : ScriptableObject
{
	public Templates[] DefaultTemplates;

	[Space(15)]
	public ShaderVariantCollection[] ShaderVariantCollectionBase;
	
	public TemplatesVariantCollection[] ShaderVariantTemplates;//@ShaderLod variants collection

	[Space(50)]
	public AndroindDevices AndroindDevices;
	
	public AppleDevices AppleDevices;


	/// <summary>
	/// -1 until a template is chosen. A custom device match sets it to 0; an index lookup sets it
	/// to the requested indexID.
	/// </summary>
	private int _curIndexTemplates = -1;

	public int GetIndexTemplates()
	{
		//Если 0 указываем всегда устройство с которого зашел в игру
		if (PlayerPrefs.GetInt("SettingsDeviceQuality", 0) == 0)
		{
			return 0;
		}

		return _curIndexTemplates;
	}



	/// <summary>
	/// Кеширует Шейдерные варианты для смены материалов-шейдеров без фризов
	/// </summary>
	/// <param name="lod">Уровень LOD Шейдера</param>
	public void SetVariantShader(int lod)
	{
		// Base collections are warmed at any LOD; the isWarmedUp check keeps a collection from
		// being warmed twice.
		for (int i = 0; i < ShaderVariantCollectionBase.Length; i++)
		{
			if (ShaderVariantCollectionBase[i] != null && !ShaderVariantCollectionBase[i].isWarmedUp)
			{
				ShaderVariantCollectionBase[i].WarmUp();
			}
		}

		for (int i = 0; i < ShaderVariantTemplates.Length; i++)
		{
			// Only collections tagged with exactly the given LOD are warmed.
			if (ShaderVariantTemplates[i] != null && ShaderVariantTemplates[i].ShadersQuality.GetHashCode() == lod)
			{
				if (ShaderVariantTemplates[i].TemplateVariantCollection != null
					&& !ShaderVariantTemplates[i].TemplateVariantCollection.isWarmedUp)
				{
					ShaderVariantTemplates[i].TemplateVariantCollection.WarmUp();
				}
			}
		}
	}


	public QualityTemplate GetQualityTemplat()
	{
		string systemModel = SystemInfo.deviceModel;

		// Only the Android tables are searched. A custom model match returns its template directly
		// and records index 0.
		for (int i = 0; i < AndroindDevices.CustomTemplatesForDevice.Length; i++)
		{
			if (AndroindDevices.CustomTemplatesForDevice[i].DeviceModel == systemModel)
			{
				Debug.Log("CustomTemplate" + AndroindDevices.CustomTemplatesForDevice[i].DeviceModel);
				_curIndexTemplates = 0;

				return AndroindDevices.CustomTemplatesForDevice[i].CustomTemplate;
			}
		}

		for (int i = 0; i < AndroindDevices.DefaultTemplatesForDevice.Length; i++)
		{
			for (int j = 0; j < AndroindDevices.DefaultTemplatesForDevice[i].DeviceModelsForTemplates.Length; j++)
			{
				if (AndroindDevices.DefaultTemplatesForDevice[i].DeviceModelsForTemplates[j] == systemModel)
				{
					return GetCurQualityTemplat(AndroindDevices.DefaultTemplatesForDevice[i].TemplateIndexID);
				}
			}
		}

		// No model matched, so the CPU-frequency band supplies the index.
		return GetCurQualityTemplat(AndroindDevices.TemplateDefaultIndexID);
	}

	public QualityTemplate GetCurQualityTemplat(byte indexID)
	{
		// Recorded before the search, so even an unmatched index is what GetIndexTemplates later
		// reports.
		_curIndexTemplates = indexID;

		for (int i = 0; i < DefaultTemplates.Length; i++)
		{
			if (DefaultTemplates[i].indexID == indexID)
			{
				return DefaultTemplates[i].Template;
			}
		}

		// An unknown index returns an empty template instead of null.
		Debug.Log("MISSING QualityTemplate");
		return new QualityTemplate();
	}
}
