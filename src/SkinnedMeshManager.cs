/*
 * Paints hit decals into the vertex colors of a character's skinned meshes, drives a burn value
 * after death, and lowers skinning quality with distance. AddSkinnedMeshes registers each renderer
 * in up to three lists. Meshes with vertices get paint state, renderers with more than one bone
 * get quality control, and PerRendererData entries receive the burn value. AddDamage finds a bone
 * collider near the hit and recolors nearby vertices of the meshes bound to that bone. LateUpdate
 * advances the burn and runs a 0.05 s step that releases the decal lock and switches skinning
 * quality.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using UnityEngine;

public class SkinnedMeshManager : MonoBehaviour {

    /// <summary>
    /// Only the first collider that OverlapSphere finds in these layers chooses the bone whose
    /// meshes get painted.
    /// </summary>
    public LayerMask BoneLayer;
    /// <summary>
    /// Hit points are converted into this transform's local space before they are compared with
    /// baked vertices. Painting lines up only if the baked mesh shares that space.
    /// </summary>
    public Transform transformObj;

    private Camera _camera;
	int i;
    int j;
    int p;
    /// <summary>
    /// Last skinning quality applied (1 or 2, 0 before the first pass), so renderers are only
    /// rewritten when the level changes.
    /// </summary>
    private byte oldBone;

    private CharacterParts _bonePartSource;

	/// <summary>
	/// Starts at -0.5 and, while dead, rises 0.1 per second for each PerRendererData entry, capped
	/// at 1. With one entry it reaches 1 after 15 s; with two entries it climbs twice as fast.
	/// </summary>
	private float _burn;

	/// <summary>
	/// Black with zero alpha, set in Start; ApplyDecal writes this color into every vertex within
	/// DecalDist of the hit.
	/// </summary>
	private Color32 paintColor;
	private bool isDead;
	private bool qualityUpdate;
	private bool weit;
	private float dist;

	//Cashed data
	private Vector3 inverseTransform;
	private float curDecalDist;

	private QualityManager QualityManagerItem;
    private DamageManager SkinnedMeshDamageItem;

    // Sets the time to update
    private const float updateTime = 0.05f;
    private float timer;
    private float distTimer=0.4f;

	/// <summary>
	/// Paint radius in transformObj's local units. It is squared into curDecalDist so ApplyDecal
	/// can compare against sqrMagnitude, for example 0.02 becomes 0.0004.
	/// </summary>
	public float DecalDist = 0.02f;


	[System.Serializable]
	public class DamageManager{
		public SkinnedMeshRenderer SkinnedMesh;
		public MeshFilter FilterMesh;

		private Renderer _render;

		public Mesh BufferMesh;
        
		/// <summary>
		/// Set before AddMesh runs. Used as the list capacity and as the size both lists must match
		/// before painting.
		/// </summary>
		public int VertexCount;
		public List<Vector3> VertoxPos;
		public List<Color32> Colors;
		private Color32 clearColor = Color.white;
		private int i;
		public Transform[] MyBone;
        public byte MyBoneCount;

		public void AddMesh(SkinnedMeshRenderer _cloneMesh, Transform[] _curBone)
        {
            SkinnedMesh = _cloneMesh;
		    MyBone = _curBone;
		    MyBoneCount = (byte)_curBone.Length;
		    BufferMesh = new Mesh ();
            SkinnedMesh.BakeMesh (BufferMesh);
            Colors = new List<Color32>(VertexCount);
            VertoxPos = new List<Vector3>(VertexCount);
		    BufferMesh.GetVertices (VertoxPos);
		    // If the shared mesh has no vertex colors, this list stays empty and ApplyDecal's
		    // count check skips the renderer.
		    SkinnedMesh.sharedMesh.GetColors (Colors);
		}

		public bool СheckBone(Transform bone)
        {
		    for (i = 0; i < MyBone.Length; i++) {
			    if (bone == MyBone[i]) {
			    	return true;
			    }
            }
			return false;
        }

		public Transform GetRandomBone()
        {
		    // Random.Range with int bounds excludes the upper one, so any index from 0 to
		    // MyBoneCount - 1 can be returned.
		    return MyBone[Random.Range(0, MyBoneCount)];
        }

		public Renderer GetRenderer
        {
            get { return _render; }
        }
	}

	[System.Serializable]
	public class QualityManager{
		public SkinnedMeshRenderer SkinnedMesh;
		public void AddSkinLink(SkinnedMeshRenderer _linkMesh)
        {
            SkinnedMesh = _linkMesh;
        }
	}

    private List<QualityManager> SkinQualityMeshes = new List<QualityManager>(0); 
    private List<DamageManager> SkinnedMeshDamageManager = new List<DamageManager>(0);
    private List<PerRendererData> PerRendererData = new List<PerRendererData>(0);

    /// <summary>
    /// Found lazily among the children on first read and then cached; AddSkinnedMeshes needs it to
    /// look up each renderer's bones.
    /// </summary>
    public CharacterParts BonePartSource
    {
        get
        {
            if (_bonePartSource == null)
            {
                _bonePartSource = gameObject.GetComponentInChildren<CharacterParts>();
            }
            return _bonePartSource;
        }
        set
        {
            _bonePartSource = value;
        }
    }

	public bool IsDead{
		set{
			isDead = value;
			if(isDead)
            {
				dist = 0;
            	if (_camera != null)
            		dist = (_camera.transform.position - transformObj.position).sqrMagnitude;

                // A square magnitude: beyond 255, which is about 16 units away, the component
                // removes itself once no tracked mesh is visible.
                if (dist > 255)
                {
                    bool anyHidden = false;
                    bool anyVisible = false;
                    for(i = 0; i < SkinnedMeshDamageManager.Count; i++)
                    {
                        if(SkinnedMeshDamageManager[i].SkinnedMesh != null)
                        {
                            if(!SkinnedMeshDamageManager[i].SkinnedMesh.isVisible)
                            {
                                anyHidden = true;
                            }
                            else
                            {
                                anyVisible = true;
                                break;
                            }
                        }
                    }
                    if (anyHidden && !anyVisible)
                    {
                        Destroy(this);
                    }
                }
			}else{
                // Reviving clears the burn on every renderer and restarts _burn from its
                // starting value.
                _burn = -0.5f;
                for(p = 0; p < PerRendererData.Count; p++)
                {
                    PerRendererData[p].DataBurn = 0;
                }
			}
		}
	}

	void Start () 
	{
		oldBone = 0;

		paintColor = Color.black;
		paintColor.a = 0;
		_burn = -0.5f;
		updateDecal = false;
    }

    /// <summary>
    /// Destroys each tracked renderer's shared mesh together with its baked buffer, but only when
    /// the shared mesh still exists.
    /// </summary>
    void OnDestroy()
    {
        for (i = 0; i < SkinnedMeshDamageManager.Count; i++)
        {
            DamageManager dm = SkinnedMeshDamageManager[i];

            if (dm != null)
            {
                if (dm.SkinnedMesh != null && dm.SkinnedMesh.sharedMesh != null)
                {
                    Destroy(dm.SkinnedMesh.sharedMesh);
                    Destroy(dm.BufferMesh);
                }
            }
        }

        SkinnedMeshDamageManager.Clear();
    }

    public void AddSkinnedMeshes(SkinnedMeshRenderer _rend, PerRendererData _perRendererData, int _vertexCount)
    {
        // A vertex count of 0 registers the renderer for burn and quality control only, without
        // paint state.
        if (_vertexCount != 0)
        {
            SkinnedMeshDamageItem = new DamageManager();
            SkinnedMeshDamageItem.VertexCount = _vertexCount;
            SkinnedMeshDamageItem.AddMesh(_rend, BonePartSource.CurBone(_rend));
            SkinnedMeshDamageManager.Add(SkinnedMeshDamageItem);
        }

        if (_perRendererData != null)
        {
            PerRendererData.Add(_perRendererData);
        }

        // Renderers with one bone or none keep whatever skinning quality they already have.
        if (BonePartSource.CurBone(_rend).Length > 1)
        {
            QualityManagerItem = new QualityManager();
            QualityManagerItem.AddSkinLink(_rend);
            SkinQualityMeshes.Add(QualityManagerItem);
        }
    }

	public void AddDamage(Vector3 hitPoint){
		if (DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalBlood == false)
        {
			return;
		}

		if(!DontDestroyMonoSingleton<QualityController>.Instance.UseDecal)
        {
            return;
		}

		// Skips hits at the origin, hits after death, and any hit while updateDecal is set. This
		// limits painting to one hit per 0.05 s step.
		if ( hitPoint ==  Vector3.zero || transformObj == null || isDead || SkinnedMeshDamageManager==null || updateDecal)
        {
			return;
		}

		curDecalDist = DecalDist;
		curDecalDist *= curDecalDist;
		inverseTransform = transformObj.InverseTransformPoint(hitPoint);

        _hitBones = Physics.OverlapSphere(hitPoint, 0.1f, BoneLayer.value);

        if (_hitBones.Length == 0)
        {
            return;
        }

        updateDecal = true;
        ApplyDecal();
	}

    private void ApplyDecal()
    {
        for (i = 0; i < SkinnedMeshDamageManager.Count; i++)
        {
            DamageManager dm = SkinnedMeshDamageManager[i];

            if (dm == null || _hitBones[0] == null)
            {
                continue;
            }

            if (dm.СheckBone(_hitBones[0].transform) && dm.VertexCount > 0 && dm.SkinnedMesh != null && !dm.SkinnedMesh.Equals((null)) && dm.SkinnedMesh.sharedMesh != null && !dm.SkinnedMesh.sharedMesh.Equals((null)))
            {
                // Re-bakes the current pose so vertices are compared where they are now. With
                // DecalDist 0.02, a vertex 0.015 away (0.000225) is painted and one 0.025 away
                // (0.000625) is not.
                dm.SkinnedMesh.BakeMesh(dm.BufferMesh);
                dm.BufferMesh.GetVertices(dm.VertoxPos);

                // The counts must match VertexCount so that neither list is indexed past its end.
                if (dm.VertexCount == dm.VertoxPos.Count && dm.VertexCount == dm.Colors.Count)
                {
                    for (j = 0; j < dm.VertexCount; j++)
                    {

                        if ((dm.VertoxPos[j] - inverseTransform).sqrMagnitude < curDecalDist)
                        {
                            dm.Colors[j] = paintColor;
                        }
                    }
                    // Writes into the shared mesh, so every renderer using that mesh shows the
                    // accumulated paint.
                    dm.SkinnedMesh.sharedMesh.SetColors(dm.Colors);
                }
            }
        }
    }

	private bool updateDecal;

    void LateUpdate()
    {
        if (isDead && _burn < 1)
        {
            for (p = 0; p < PerRendererData.Count; p++)
            {
                _burn += Time.deltaTime * 0.1f;
                if (_burn > 1)
                {
                    _burn = 1;
                }

                PerRendererData[p].DataBurn = _burn;
            }
        }
        // limited update cycle
        if (timer > 0 || _burn >= 1)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            timer = updateTime;
            CustomFixedUpdate();
        }
    }

	private void CustomFixedUpdate () 
	{
		if(updateDecal)
        {
			updateDecal = false;
		}

		SkinQualityUpdate ();
	}

	private void SkinQualityUpdate()
    {
		// Distances are squared: beyond 64 (8 units) meshes skin with one bone per vertex, closer
		// they use two. With no camera, one is fetched and one-bone quality is applied meanwhile.
		if ( SkinQualityMeshes.Count == 0 || transformObj == null)
			return;

		if (_camera != null)
        {
			dist = (_camera.transform.position - transformObj.position).sqrMagnitude;
			if (dist > 64) {
				qualityUpdate = true;
			} else {
				qualityUpdate = false;
			}
		}
        else
        {
			_camera = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera;
			qualityUpdate = true;
		}

		if (qualityUpdate) {
			if (oldBone != 1) {
				for (i = 0; i < SkinQualityMeshes.Count; i++) {
					if (SkinQualityMeshes [i].SkinnedMesh != null) {
						SkinQualityMeshes [i].SkinnedMesh.quality = SkinQuality.Bone1;
					}
				}
				oldBone = 1;
			}
            
		} else {
			if (oldBone != 2) {
				for (i = 0; i < SkinQualityMeshes.Count; i++) {
					if (SkinQualityMeshes [i].SkinnedMesh != null) {
						SkinQualityMeshes [i].SkinnedMesh.quality = SkinQuality.Bone2;
					}
				}
				oldBone = 2;
			}
		}

    }

	/// <summary>
	/// For a character in front of the camera, re-bakes every paint buffer at an interval of
	/// squared distance / 15000, so 20 units (400) gives about 0.027 s. Behind the camera the
	/// interval resets to zero, so it runs as soon as the character is back in view.
	/// </summary>
	private void SkinBatchUpdate()
    {

		if (_camera != null)
        {
			dist = (_camera.transform.position - transformObj.position).sqrMagnitude;
            if (Vector3.Angle(_camera.transform.forward, (transformObj.position - _camera.transform.position)) < 90)
            {
                weit = false;
			}
            else 
            {
				weit = true;
				distTimer = 0;
			}
		}
        else 
        {
			dist = 1600;
			_camera = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera;
			weit = true;
		}

		if (weit) {
			return;
		}

		distTimer -= Time.deltaTime;
		if (distTimer > 0) {
			return;
		}

        if (dist > 1600 && isDead)
        {
            dist = 1600;
        }

        distTimer = dist / 15000;

        for (i = 0; i < SkinnedMeshDamageManager.Count; i++)
        {
            DamageManager dm = SkinnedMeshDamageManager[i];

            if (dm == null)
            {
                continue;
            }

            if (dm.MyBoneCount >= 1 && dm.SkinnedMesh != null && !dm.SkinnedMesh.Equals((null)))
            {
                dm.SkinnedMesh.BakeMesh(dm.BufferMesh);

                if (!isDead)
                {
                    dm.BufferMesh.SetColors(dm.Colors);
                }
            }
        }
    }

    private Collider[] _hitBones = new Collider[0];
}
