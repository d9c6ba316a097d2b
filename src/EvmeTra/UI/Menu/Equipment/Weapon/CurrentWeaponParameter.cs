using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
	/// <summary>
	/// Класс отвечает за графическое отображение значения параметра (характеристики) оружия.
	/// Добавлять скрипт к префабу экрана текущего оружия,
	/// для указания оного необходимо указать ссылки на графические элементы на сцене (на основании префаба)
	/// метод <c>UpdateView()</c>, обновляет графическое значение параметра оружия.
	/// </summary>
	public class CurrentWeaponParameter : MonoBehaviour
	{
		[SerializeField] private Text valueText;
		[SerializeField] private Image progressImage;
		[SerializeField] private Image progressImagePlus;
		[SerializeField] private Image progressImageMinus;
		[SerializeField] private int maxValue = 50;

		/// <summary>
		/// Обновляет графическое значение параметра и его сравнение с другим значением.
		/// </summary>
		/// <param name="value">Значение параметра текущего оружия.</param>
		/// <param name="realValue">Значение для сравнения.</param>
		public void UpdateView(float value, float realValue)
		{
			// Shows this weapon's own value, never the compared one.
			valueText.text = value.ToString();
			// The bar fills to the smaller value, with a plus or minus overlay up to the larger
			// one. Values are scaled by maxValue and clamped, e.g. 25 of 50 fills half.
			if (realValue < value)
			{
				progressImage.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
				progressImagePlus.gameObject.SetActive(true);
				progressImagePlus.fillAmount = Mathf.Clamp(value / maxValue, 0, 1);
				progressImageMinus.gameObject.SetActive(false);
			}
			else if(realValue > value)
			{
				progressImage.fillAmount = Mathf.Clamp(value / maxValue, 0, 1);
				progressImageMinus.gameObject.SetActive(true);
				progressImageMinus.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
				progressImagePlus.gameObject.SetActive(false);
			}
			else
			{
				progressImage.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
				progressImageMinus.gameObject.SetActive(false);
				progressImagePlus.gameObject.SetActive(false);
			}            
		}
	}
}
