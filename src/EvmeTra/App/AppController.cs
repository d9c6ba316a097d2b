/*
 * Persistent singleton that holds app-wide state: the settings model, the current cameras, the
 * scene controller, the game manager and minimap, and lists of enemy transforms and canvas-bound
 * components. Assigning the player camera applies per-layer cull distances from the scene
 * controller and refreshes the frame rate. MainCameraChange picks the active main camera and
 * notifies listeners. OnCreate builds the model, and Start then applies it, loads the noise and
 * decal textures and publishes them as global shader textures.
 */
using System.Collections.Generic;
using CytaVan.Common.Domain;
using Newtonsoft.Json.Linq;
using CytaVan.Common.Utils.Singleton;
using System;
using System.Collections.Generic;
using EvmeTra.Settings;
using CytaVan.Common.Domain.App;
using BehaviorDesigner;
using System.Collections.Generic;
using EvmeTra.Game;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using System.Collections.Generic;

namespace EvmeTra.App
{
	public class AppController : DontDestroyMonoSingleton<AppController>
	{
		private AppModel _model;

		/// <summary>
		/// One entry per Unity layer, as layerCullDistances expects. An entry of 0 keeps the
		/// camera's far clip for that layer.
		/// </summary>
		private float[] distances = new float[32];
		private Camera _mainCamera;
		private bl_GameManager _gameManager;
		private Camera _playerCamera;
		[SerializeField]
        private Texture textureFx;
        [SerializeField]
        private Texture textureBloodFx;
		private SceneController _sceneController;
		public System.Action OnMainCameraChange;
		/// <summary>
		/// Entries become null once their objects are destroyed. Callers skip or prune them.
		/// </summary>
		private List<Transform> DeaditesList = new List<Transform>();
		private List<SetCanvasBounds> CanvasBoundsList = new List<SetCanvasBounds>();
		private ResourceBase _resourceBase;
		private byte deaditesCount = 0; 

		public AppController () 
        {

		}
		
		public AppModel Model
		{
			set { _model = value; }
			get { return _model; }
		}
		public Camera MainCamera
		{
			get {
				// Falls back to the player camera when no main camera is set.
				if(_mainCamera == null)
				{
					return _playerCamera;
				}
				else 
				{
					return _mainCamera;
				}
			}
			set { _mainCamera = value; }
		}
		public bl_GameManager GameManager
		{
			get {
				// Looked up lazily among root objects. The first match is cached, and null is
				// returned while none exists.
				if (_gameManager == null) {
					List<bl_GameManager> game = bl_UtilityHelper.GetRootGameObjects<bl_GameManager>();
					if(game.Count > 0)
					{
						_gameManager = game[0];
					}
				}
				return _gameManager;
			}
            set { _gameManager = value; }
		}
		public Camera PlayerCamera
		{
			get { return _playerCamera; }
			set { 
				_playerCamera = value; 
				// Cull distances are set only when there is a scene controller, a non-null camera
				// and a positive GlobalFarClip. Layers 0, 1, 9 and 23 get that clip and layer 29
				// gets 50.
				if ( _sceneController != null )
				{
					if (_playerCamera != null) 
					{
						float clipDist = _sceneController.ToolsSceneGameObjectsController.GlobalFarClip;
						if (clipDist > 0) 
						{
							distances [0] = clipDist;
							distances [1] = clipDist;
							distances [9] = clipDist;
							distances [23] = clipDist;
							distances [29] = 50;
							_playerCamera.layerCullDistances = distances;
						}
					}
					_sceneController.CameraUpdate ();
				}
				// The frame rate is refreshed on every assignment, even when the camera is null.
				QualityController.Instance.SetFrameRate ();
			}
		}
		public SceneController CurSceneController
		{
			get { return _sceneController; }
            set { _sceneController = value; }
		}
		public void AddDeadites(Transform _deadite)
		{
			// After adding, destroyed (null) entries are removed from the list.
			DeaditesList.Add (_deadite);
			for(int i = 0;i < DeaditesList.Count; ++i)
			{
				if(DeaditesList[i] == null)
				{
					DeaditesList.RemoveAt (i);
				}
			}
		}

		public byte GetCountDeaditesInZone(Vector3 playerPos, float zoneRadius)
		{
			deaditesCount = 0;
			for(int i = 0,cnt = DeaditesList.Count;i < cnt; ++i)
			{
				if(DeaditesList[i] != null)
				{
					// The squared distance is compared with zoneRadius directly, so zoneRadius is
					// in squared units: a value of 100 counts enemies within 10 units.
					if((DeaditesList[i].position - playerPos).sqrMagnitude < zoneRadius) 
					{
						deaditesCount += 1;
					}
				}
			}
			return deaditesCount;
		}
		private bl_MiniMap _miniMap;
		public bl_MiniMap MiniMap
		{
			get { return _miniMap; }
			set { _miniMap = value; }
		}

		private FullscreenFX _fullscreenFX;
		public FullscreenFX FullscreenFX
		{
			get 
			{
				// Found once with FindObjectOfType and cached while the object exists.
				if(_fullscreenFX == null)
				{
					_fullscreenFX = FindObjectOfType<FullscreenFX> ();
				}
				return _fullscreenFX;
			}
		}

		public void AddSetCanvasBounds(SetCanvasBounds canvasBounds)
		{
			// After adding, destroyed (null) entries are removed from the list.
			CanvasBoundsList.Add (canvasBounds);
			for(int i = 0;i < CanvasBoundsList.Count; ++i)
			{
				if(CanvasBoundsList[i] == null)
				{
					CanvasBoundsList.RemoveAt (i);
				}
			}
			
		}

        public void ResetCanvasBounds()
        {
            for (int i = 0, cnt = CanvasBoundsList.Count; i < cnt; ++i)
            {
                if (CanvasBoundsList[i] != null)
                {
                    // Null (destroyed) entries are skipped.
                    CanvasBoundsList[i].ResetCanvasScaler();
                }
            }
        }

		protected override void OnCreate()
		{
			base.OnCreate();
			// The model must exist before Start calls Apply on it.
			_model = new AppModel();
		}

		private void Start()
		{
			_model.Apply();
			// Picks Camera.main and notifies the OnMainCameraChange listeners.
			MainCameraChange ( null );
            textureFx = Resources.Load("Textures/fx") as Texture;
            Shader.SetGlobalTexture("_NoiseTex", textureFx);
            textureBloodFx = Resources.Load("Textures/bloodDecal") as Texture;
            Shader.SetGlobalTexture("_DecalTex", textureBloodFx);
            // Replaces the cull-distance array with a zeroed one.
            distances = new float[32];
		}

		public void MainCameraChange ( Camera curCamera = null )
		{
			if ( curCamera == null )
			{
				// Null selects Camera.main, which is itself null when no camera is tagged
				// MainCamera.
				_mainCamera = Camera.main; 
			} 
			else
			{
				_mainCamera = curCamera;
			}

			if ( OnMainCameraChange != null )
			{
				OnMainCameraChange();
			}
		}
	} // class
} //namespace
