/*
 * Makes the locally owned networked object the minimap's target when connected and a minimap
 * exists.
 */
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

public class MiniMapMarker : bl_PhotonHelper
{
    private bl_MiniMap _miniMap;

    private void Start()
    {
        if (!isConnected) return;
        _miniMap = DontDestroyMonoSingleton<AppController>.Instance.MiniMap;
        if(isMine && _miniMap != null)
        {
            _miniMap.SetTarget(gameObject);
        }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
}
