using System.Collections;
using System.Collections.Generic;

using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;

using Newtonsoft.Json;

using PlayFab.ClientModels;

using UnityEngine;

public class DeaditeSpawnManager : bl_PhotonHelper
{
    /// <summary>
    /// Звук появления нового волна
    /// </summary>
    [SerializeField]
    private AudioSource spawnSound;

    #region Classes
    private class DeaditeGroupData
    {
        public DeaditeType Type;
        public int Level;
    }
    #endregion Classes

    [SerializeField]
    private List<DeaditeGroupData> deaditesGroup = new List<DeaditeGroupData>();
    private Stack<string> freeNames = new Stack<string>();

    private bl_GameManager gameManager;
    private bl_RoomMenu roomMenu;

    private DeaditeSettingsData deaditeSettingsData;
    private List<DeaditesWaveData> deaditesWaves;

    [SerializeField]
    private int liveDeaditesCount;
    private int spawnDeaditesCount;
    private int maxDeaditeLevel;

    public int WavesCount;

    /// <summary>
    /// True while fewer deadites have been spawned than the group holds. A null or empty group
    /// counts as not spawning.
    /// </summary>
    private bool IsSpawning => spawnDeaditesCount != (deaditesGroup != null ? deaditesGroup.Count : 0);

    /// <summary>
    /// Возвращает неиспользованное имя или вычисляет идентификатор для нового
    /// </summary>
    private string FreeName => freeNames.Count > 0 ? freeNames.Pop() : "Deadite" + WavesCount + spawnDeaditesCount;

    #region UNITY_HOOKS
    private void Awake()
    {
        if(GetGameMode != GameMode.ED)
        {
            return;
        }

        gameManager = GetComponent<bl_GameManager>();
        roomMenu = GetComponent<bl_RoomMenu>();

        var data = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog("DeaditesWaves");
        if(data != null)
        {
            // If the catalog item or its JSON is missing, waves stay null and Spawn does nothing.
            var result = JsonConvert.DeserializeObject<List<DeaditesWaveData>>(data.CustomData);

            if(result != null)
            {
                deaditesWaves = result;
            }
        }

        deaditeSettingsData = PlayFabManager.Instance.PlayFabStore.DeaditeSettings;
        if (deaditeSettingsData != null)
        {
            // Highest usable level index. With 5 settings entries the cap is 4, and spawned levels
            // above it are clamped.
            maxDeaditeLevel = deaditeSettingsData.Deadites.Count - 1;
        }
    }
    #endregion UNITY_HOOKS

    #region METHODS
    /// <summary>
    /// Начинает спавнить Дедитов
    /// </summary>
    public void Spawn()
    {
        // Only the master spawns, and never while the current group is still being spawned.
        if(!PhotonNetwork.isMasterClient || GetGameMode != GameMode.ED || deaditesWaves == null || deaditesWaves.Count == 0 || IsSpawning)
        {
            return;
        }

        // AllBuffered also replays these calls, in this order, to players who join later.
        GenerateGroup();
        photonView.RPC("SyncCountSpawnDeadites", PhotonTargets.AllBuffered, 0);
        photonView.RPC("SyncNewWave", PhotonTargets.AllBuffered);
        StartCoroutine(StartSpawning());
    }

    /// <summary>
    /// Генерирует основную информацию о том какие виды и с каким уровнем будут Дедиты в волне
    /// </summary>
    private void GenerateGroup()
    {
        // Always builds from the first remaining wave. Waves are dropped only while more than one
        // remains, so the last wave repeats for the rest of the game.
        var deadites = deaditesWaves[0].Deadites;
        deaditesGroup = new List<DeaditeGroupData>();

        // Формирует данные о каждом Дедите
        foreach(var item in deadites)
        {
            for(int i = 0; i < item.Count; ++i)
            {
                // Integer Random.Range excludes its upper bound, hence the +1: MinLevel 2 and
                // MaxLevel 4 yield 2, 3 or 4.
                deaditesGroup.Add(new DeaditeGroupData
                {
                    Level = Random.Range(item.MinLevel, item.MaxLevel + 1),
                    Type = item.Type
                });
            }
        }

        // Every receiver, the master included, also advances its own wave list on this call, so
        // all copies stay aligned.
        photonView.RPC("SyncDeaditesGroup", PhotonTargets.AllBuffered, JsonConvert.SerializeObject(deaditesGroup));
    }

    /// <summary>
    /// Спавнить дедитов с определенным интервалом
    /// </summary>
    private IEnumerator StartSpawning()
    {
        while(IsSpawning)
        {
            if(deaditesGroup.Count > spawnDeaditesCount)
            {
                var level = deaditesGroup[spawnDeaditesCount].Level > maxDeaditeLevel ? maxDeaditeLevel : deaditesGroup[spawnDeaditesCount].Level;
                var type = deaditesGroup[spawnDeaditesCount].Type;

                gameManager.SpawnBot(Team.Deadites, string.Empty, FreeName, 0, 0, 0, 0, bl_Gun.weaponType.Count, string.Empty, string.Empty, level, type);
                // Counters change only through RPCs, so every player holds the same values.
                photonView.RPC("SyncCountSpawnDeadites", PhotonTargets.AllBuffered, spawnDeaditesCount + 1);

                photonView.RPC("SyncCountLiveDeadites", PhotonTargets.AllBuffered, liveDeaditesCount + 1);
                // One deadite per second.
                yield return new WaitForSeconds(1f);
            }
            else
            {
                photonView.RPC("SyncCountSpawnDeadites", PhotonTargets.AllBuffered, 0);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Вызывается когда Дедит погиб
    /// </summary>
    public void DeaditeDied(bl_AISync deadite)
    {
        // добавляет освободившееся имя в стек
        freeNames.Push(deadite.aiName);

        // Names are stacked on every client before this check, so a later master can reuse them.
        if(!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Отправляет информацию об количестве Дедитов, что есть на сервере
        photonView.RPC("SyncCountLiveDeadites", PhotonTargets.AllBuffered, liveDeaditesCount - 1);
        gameManager.DestroyBot(deadite.gameObject, true);

        // Запускает новую серию Дедитов
        if(!IsSpawning && liveDeaditesCount <= Random.Range(1, 3))
        {
            // Random.Range(1, 3) returns 1 or 2, so the next wave starts once one or two deadites
            // remain.
            Spawn();
        }
    }

    /// <summary>
    /// A new master resumes an unfinished wave from the synced spawn count and builds a group only
    /// if none was received.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        if(PhotonNetwork.isMasterClient && IsSpawning)
        {
            if(deaditesGroup.Count == 0)
            {
                GenerateGroup();
            }

            StartCoroutine(StartSpawning());
        }
    }
    #endregion METHODS

    #region PUN_RPC_METHODS
    /// <summary>
    /// Создать новую волну
    /// </summary>
    [PunRPC]
    private void SyncNewWave()
    {
        spawnSound.Play();

        // Posts the count before incrementing it, so the first wave posts 0 and shows 1.
        PlayerProperties.PostWave(PhotonNetwork.player, WavesCount);

        WavesCount++;

        roomMenu.GamePlayHUD.View.CombosController.AddComboNewWaveItem(WavesCount);
        
        if(PhotonNetwork.isMasterClient)
        {
            // Only the master reports, so each wave is tracked once per room.
            AnalyticsManager.Instance.TrackDeaditesWave(WavesCount);
        }
    }

    /// <summary>
    /// Синхронизация количества живых Дедитов
    /// </summary>
    /// <param name="newValue"> Количество живых Дедитов </param>
    [PunRPC]
    private void SyncCountLiveDeadites(int newValue)
    {
        liveDeaditesCount = newValue;
    }

    /// <summary>
    /// Выдает группу Дедитов с определенным содержанием
    /// </summary>
    /// <param name="json"> Группа дедитов в формате JSON </param>
    [PunRPC]
    private void SyncDeaditesGroup(string json)
    {
        // Проверяем нужно ли удалять пройденную волну
        if(deaditesWaves.Count > 1)
        {
            // уменьшаем количество повторений текущей волны
            deaditesWaves[0].RepeatCount--;
            // если повторений больше нет
            if(deaditesWaves[0].RepeatCount == 0)
            {
                // удаляем волну
                deaditesWaves.RemoveAt(0);
            }
        }

        // Если пришла информация о волне и мы не мастер клиент
        if(!PhotonNetwork.isMasterClient)
        {
            // то указываем волну данных о дедитах
            deaditesGroup = JsonConvert.DeserializeObject<List<DeaditeGroupData>>(json);
            // сбрасываем список имен
            freeNames.Clear();
        }
    }

    /// <summary>
    /// Синхронизация количества заспавненных Дедитов
    /// </summary>
    /// <param name="value"> Количество заспавненных Дедитов </param>
    [PunRPC]
    private void SyncCountSpawnDeadites(int value)
    {
        spawnDeaditesCount = value;
    }
    #endregion PUN_RPC_METHODS

    #region All
    public override void OnLeftRoom()
    {
        StopAllCoroutines();
    }
    #endregion All
}
