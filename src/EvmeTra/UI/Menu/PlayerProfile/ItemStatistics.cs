/*
 * Shows one player statistic in a Text, chosen by the serialized type, and fills it whenever the
 * object is enabled. Values come from a dictionary and time supplied through InitCustom, or from
 * PlayFabManager when none was supplied. In tournament mode every key gets a "TNM_" prefix.
 * InitCustom has to run before the object is enabled, or the first display uses PlayFabManager
 * data.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.PlayerProfile
{
	public class ItemStatistics : MonoBehaviour
	{
		public enum Type
		{
			RatingKD,
			NumOfWins,
			NumOfLesions,
			NumOfKills,
			NumOfBattles,
			TimeInBattle,
			BestScore,
			MaxKills
		}

		[SerializeField] private Text countText;
		[SerializeField] private Type type;

		private Dictionary<string, int> Stats;
		/// <summary>
		/// Nullable so that OnEnable can tell whether InitCustom supplied a time; stays null until
		/// then.
		/// </summary>
		private long? TimeInBattle;

		public void InitCustom(Dictionary<string, int> stats, long timeInBattle)
		{
			Stats = stats;
			TimeInBattle = timeInBattle;
		}

		private int GetStatistics(string name)
		{
			int value=0;
			if (Stats == null)
			{
				return DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics(name);
			}
			else
			{
				// A missing key leaves value at 0, so an absent statistic shows as zero.
				Stats.TryGetValue(name, out value);
				return value;
			}
		}

		void OnEnable()
		{
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			// Without player settings the tournament mode counts as off and the plain keys are
			// used.
			var tourneyMode = ps != null ? ps.Tournament.TournamentMode : false;
			var tourneyPrefix = tourneyMode ? "TNM_" : string.Empty;
			switch (type)
			{
				case Type.RatingKD:
					var amountOfD = GetStatistics(tourneyPrefix + "NumOfDeaths");
					var amountOfK = GetStatistics(tourneyPrefix + "NumOfKills");
					// Zero deaths are treated as one so the division is safe; 7 kills with 0
					// deaths shows 7.0.
					if(amountOfD == 0)
					{
						amountOfD = 1;
					}
					
					// One decimal place, so 15 kills over 4 deaths (3.75) displays as 3.8.
					countText.text = string.Format("{0:N1}", (float)amountOfK/amountOfD);
					break;
				case Type.NumOfWins:
					countText.text = GetStatistics(tourneyPrefix + "NumOfWins").ToString();
					break;
				case Type.NumOfLesions:
					countText.text = GetStatistics(tourneyPrefix + "NumOfLesions").ToString();
					break;
				case Type.NumOfKills:
					countText.text = GetStatistics(tourneyPrefix + "NumOfKills").ToString();
					break;
				case Type.NumOfBattles:
					countText.text = GetStatistics(tourneyPrefix + "NumOfBattles").ToString();
					break;
				case Type.TimeInBattle:
					long timeInBattle = 0;

					// With no custom time, the value comes from tournament or regular progress; if
					// settings are missing it stays 0 and shows as 0.00:00:00.
					if (!TimeInBattle.HasValue)
					{
						if (ps != null)
						{
							timeInBattle = tourneyMode ? ps.Tournament.timeInBattle : ps.Progress.TimeInBattle;
						}
					}
					else
					{
						timeInBattle = TimeInBattle.Value;
					}
					var span = System.TimeSpan.FromSeconds(timeInBattle);
					// Shown as days.hh:mm:ss, so 90061 seconds becomes 1.01:01:01.
					countText.text = string.Format("{0}.{1:D2}:{2:D2}:{3:D2}",span.Days, span.Hours, span.Minutes, span.Seconds);
					break;
				case Type.BestScore:
					countText.text = GetStatistics(tourneyPrefix + "BestScore").ToString();
					break;
				case Type.MaxKills:
					countText.text = GetStatistics(tourneyPrefix + "MaxKills").ToString();
					break;
				default:
					Debug.Log("ItemStatistics.OnEnable() unknow type " + type.ToString());
					break;
			}
		}
	}
}
