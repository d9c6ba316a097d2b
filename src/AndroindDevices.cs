/*
 * Serializable data that maps the running device to a quality template. Android entries match by
 * model string and Apple entries by a byte device index. On each side a custom entry can carry its
 * own template for one device, or a default entry can point a list of devices at a shared template
 * index. When no entry matches, TemplateDefaultIndexID picks an index from the CPU frequency. A
 * separate pairing ties a shader variant collection to a shader LOD level.
 */
using System;
using UnityEngine;

[Serializable]
public class TemplatesVariantCollection
{
	public ShaderVariantCollection TemplateVariantCollection;
	/// <summary>
	/// Shader LOD level this collection belongs to; SetVariantShader warms the collection only when
	/// the active level equals this value.
	/// </summary>
	public ShadersQualityLOD ShadersQuality = ShadersQualityLOD.LOD150;
}

/// <summary>
/// Android 
/// CustomTemplatesForDevice id > DefaultTemplatesForDevice 
/// Если в CustomTemplatesForDevice и DefaultTemplatesForDevice не найдено, выберем
/// на основе процессора
/// </summary>
[Serializable]
public class AndroindDevices
{
	/// <summary>
	/// Overwritten on every read of the property below, so it holds nothing callers can rely on
	/// between reads.
	/// </summary>
	private byte templateDefaultIndexID;

	public DefaultAndroindDevice[] DefaultTemplatesForDevice;
	public CustomAndroindDevice[] CustomTemplatesForDevice;

	/// <summary>
	/// Maps SystemInfo.processorFrequency, which Unity reports in MHz, to a template index from 1
	/// to 5. Example: 2000 MHz fails the 3050, 2650 and 2250 tests and passes 1850, giving 3; a CPU
	/// reported as 0 reaches the else branch and gets 1.
	/// </summary>
	public byte TemplateDefaultIndexID
	{
		get
		{
			if (SystemInfo.processorFrequency > 3050)
			{
				templateDefaultIndexID = 5;
			}
			else if (SystemInfo.processorFrequency > 2650)
			{
				templateDefaultIndexID = 5;
			}
			else if (SystemInfo.processorFrequency > 2250)
			{
				templateDefaultIndexID = 4;
			}
			else if (SystemInfo.processorFrequency > 1850)
			{
				templateDefaultIndexID = 3;
			}
			else if (SystemInfo.processorFrequency > 1450)
			{
				templateDefaultIndexID = 2;
			}
			else
			{
				templateDefaultIndexID = 1;
			}

			if (templateDefaultIndexID < 1)
			{
				templateDefaultIndexID = 1;
			}

			return templateDefaultIndexID;
		}
	}
}

/// <summary>
/// Android
/// </summary>
[Serializable]
public class DefaultAndroindDevice
{
	/// <summary>
	/// Looked up against QualityTemplateBase.DefaultTemplates by indexID for every model in the
	/// list below.
	/// </summary>
	public byte TemplateIndexID;

	/// <summary>
	/// Matched against SystemInfo.deviceModel with ordinal, case-sensitive string equality.
	/// </summary>
	public string[] DeviceModelsForTemplates;
}


/// <summary>
/// Android
/// </summary>
[Serializable]
public class CustomAndroindDevice
{
	[Space(5)]
	public QualityTemplate CustomTemplate;
	/// <summary>
	/// Checked before any DefaultAndroindDevice list, so a match here wins over a model listed in a
	/// default entry.
	/// </summary>
	public string DeviceModel = string.Empty;
}

/// <summary>
/// Apple
/// </summary>
[Serializable]
public class AppleDevices
{
	private byte templateDefaultIndexID;

	public DefaultAppleDevice[] DefaultTemplatesForDevice;
	public CustomAppleDevice[] CustomTemplatesForDevice;

	/// <summary>
	/// Same banding as the Android getter but with thresholds 50 MHz lower. For example, 2200 MHz
	/// is not above 2200, so it gets 3, not 4.
	/// </summary>
	public byte TemplateDefaultIndexID
	{
		get
		{
			if (SystemInfo.processorFrequency > 3000)
			{
				templateDefaultIndexID = 5;
			}
			else if (SystemInfo.processorFrequency > 2600)
			{
				templateDefaultIndexID = 5;
			}
			else if (SystemInfo.processorFrequency > 2200)
			{
				templateDefaultIndexID = 4;
			}
			else if (SystemInfo.processorFrequency > 1800)
			{
				templateDefaultIndexID = 3;
			}
			else if (SystemInfo.processorFrequency > 1400)
			{
				templateDefaultIndexID = 2;
			}
			else
			{
				templateDefaultIndexID = 1;
			}

			if (templateDefaultIndexID < 1)
			{
				templateDefaultIndexID = 1;
			}

			return templateDefaultIndexID;
		}
	}
}

/// <summary>
/// Apple
/// </summary>
[Serializable]
public class DefaultAppleDevice
{
	public byte TemplateIndexID;

	public byte[] DevicesIndexForTemplate;//Для более удобного поиска
}

/// <summary>
/// Apple
/// </summary>
[Serializable]
public class CustomAppleDevice
{
	public byte DeviceIndex;//Для более удобного поиска
	
	[Space(5)]
	public QualityTemplate CustomTemplate;
}
