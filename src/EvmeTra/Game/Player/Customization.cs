/*
 * Builds a player's visible character from a customization set and swaps model parts, meshes and
 * materials to match it. Setup is the entry point. It takes either a set name or a JSON set,
 * rebuilds a CustomizationSet from static character data (a Resources config merged with PlayFab
 * item definitions), and applies the current loadout's armor. It then instantiates the network and
 * optional local character prefabs and assigns each part's mesh, materials, hair and beard colors
 * and tattoo data. Built sets are stored per loadout in Sets, and ChangeSet writes the current one
 * back into the PlayFab loadouts.
 */
using System;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;

namespace EvmeTra.Game.Player
{
    public class Customization : MonoBehaviour
    {
        #region SerializeFields

        /// <summary>
        /// Setup falls back to this component's own transform when nothing is assigned; children
        /// whose name contains the character prefix are destroyed on a character swap.
        /// </summary>
        [SerializeField] private Transform networkModelContainer;

        /// <summary>
        /// Optional; when null, no local prefab is loaded and objects flagged IsLocal are skipped
        /// during Setup.
        /// </summary>
        [SerializeField] private Transform localModelContainer;

        [SerializeField] private PlayerSettingsStorage playerSettingsStorage;

        [Header("Palette")]
        [SerializeField] private Texture2D hairGradient;

        [SerializeField] private Texture2D beardGradient;
        
        /// <summary>
        /// Preview mode caches loaded prefabs, shares meshes instead of instancing them, forces
        /// four-bone skinning, and never registers renderers with skinnedMeshManager.
        /// </summary>
        [SerializeField] private bool isPreview;
        
        [SerializeField] private bool lightProbesOff;

        #endregion

        #region PrivateFields

        /// <summary>
        /// Selects CustomizationFactory over Resources for prefabs, meshes and materials.
        /// </summary>
        private bool useCustomizationFactory = true;
        
        private Transform networkModel;

        private Transform localModel;

        public SkinnedMeshManager skinnedMeshManager;

        /// <summary>
        /// False until the first Setup pass, so that first call always rebuilds even if the set
        /// name already matches currentSetName.
        /// </summary>
        private bool setuped;

        /// <summary>
        /// Keyed by full Resources path; a null load result is cached too.
        /// </summary>
        private Dictionary<string, Transform> previewCache = new Dictionary<string, Transform>();
        #endregion

        public static Action OnSkinChanged = null;
        
        public Action<string> OnCharacterChanged;
        
        public static Action<string> OnSkinPreviewChanged;

        #region CharacterData

        /// <summary>
        /// Shared by all instances and loaded lazily by CharacterData.
        /// </summary>
        private static CustomizationCharacterData characterData;

        private string prefabPath = "Prefabs/Character";

        private string materialPath = "Materials/Character/Customization";

        private string modelPath = "Models/Character/Customization";

        /// <summary>
        /// Per-loadout sets are keyed by this prefix plus the loadout index, for example "custom0",
        /// "custom1".
        /// </summary>
        private string custumSetName = "custom";

        private string currentCharacterName = string.Empty;

        /// <summary>
        /// Active item uids containing this prefix name the character prefab to load.
        /// </summary>
        private string characterNamePrefix = "Character_";
        
        public Dictionary<string, CustomizationSet> Sets = new Dictionary<string, CustomizationSet>();

        public static CustomizationCharacterData CharacterData
        {
            get
            {
                // The first access parses the JSON config and merges PlayFab items. Later reads
                // return the cached object until the setter replaces it.
                if (characterData == null)
                {
                    TextAsset textAsset = (TextAsset) Resources.Load("Configs/Customize/Character", typeof(TextAsset));
                    if (textAsset != null)
                    {
						characterData = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomizationCharacterData>(textAsset.text);
					}

                    // PlayFab
                    List<CustomizationCharacter.BodyPart.BodyPartItem> bodyPartItems;
                    // When the PlayFab item list is unavailable, the data is returned with only
                    // the config's items and nothing is merged.
                    if (!PlayFabManager.Instance.TryGetItemInitSettings("BodyPartItem", out bodyPartItems))
                    {
                        Debug.LogWarning($"{nameof(Customization)}.{nameof(CharacterData)} can't load {nameof(bodyPartItems)}");
                        return characterData;
                    }

                    foreach (CustomizationCharacter ch in characterData.Characters)
                    {
                        FillCharacterItems(ch, bodyPartItems);
                    }
                }

                return characterData;
            }
            set { characterData = value; }
        }

        /// <summary>
        /// Runs FillItems over the five body-part lists, so each entry whose Uid has a PlayFab
        /// definition is replaced by that definition.
        /// </summary>
        public static void FillCharacterItems(CustomizationCharacter ch, List<CustomizationCharacter.BodyPart.BodyPartItem> bodyPartItems)
        {
            FillItems(ch.Hair.Items, bodyPartItems, ch.Uid);
            FillItems(ch.Beard.Items, bodyPartItems, ch.Uid);

            FillItems(ch.Accessories.Items, bodyPartItems, ch.Uid);
            FillItems(ch.BodyArmor.Items, bodyPartItems, ch.Uid);
            FillItems(ch.LegsArmor.Items, bodyPartItems, ch.Uid);
        }

        /// <summary>
        /// Replaces dsc entries in place with the src object of the same Uid and keeps unmatched
        /// entries as they are. A matched item with no CharacterUid is stamped with the owning
        /// character's uid, and that change lands on the src object itself.
        /// </summary>
        private static void FillItems(List<CustomizationCharacter.BodyPart.BodyPartItem> dsc, List<CustomizationCharacter.BodyPart.BodyPartItem> src, string characterUid)
        {
            for (int i = 0; i < dsc.Count; i++)
            {
                string uid = dsc[i].Uid;
                CustomizationCharacter.BodyPart.BodyPartItem item = src.Find(x => x.Uid == uid);
                if (item == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(item.CharacterUid))
                {
                    item.CharacterUid = characterUid;
                }
                dsc[i] = item;
            }
        }

        

        /// <summary>
        /// Loads the PlayFab "Customization" sets into Sets, replacing earlier contents. It then
        /// makes sure each loadout index has a "custom" slot; for example, three loadouts ensure
        /// custom0 to custom2 exist as empty sets.
        /// </summary>
        private void FillSets()
        {
            List<CustomizationSet> loadedSets;
            if (!PlayFabManager.Instance.TryGetItemInitSettings("Customization", out loadedSets))
            {
                GetOffline();
            }
            else
            {
                Sets.Clear();
                foreach (CustomizationSet set in loadedSets)
                {
                    Sets.Add(set.Name, set);
                }
			}

            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                for (int i = 0; i < playerSettings.Loadouts.Count; i++)
                {
                    string name = custumSetName + i;
                    if (!Sets.ContainsKey(name))
                    {
                        Sets.Add(name, new CustomizationSet(name));
                    }
                }
            }			
		}
        #endregion

        string currentSetName = "default_customization_set";

        List<SkinDataItem> skinItems = new List<SkinDataItem>();

        void Start()
        {
            GetOffline();
        }

        private void OnEnable()
        {
            if (playerSettingsStorage != null)
                playerSettingsStorage.OnDataLoaded += OnDataLoaded;
        }

        private void OnDisable()
        {
            if (playerSettingsStorage != null)
                playerSettingsStorage.OnDataLoaded -= OnDataLoaded;
        }

        /// <summary>
        /// Reapplies the current loadout's set whenever stored settings load, except while a set
        /// named "preview" is shown.
        /// </summary>
        private void OnDataLoaded(PlayerSettingsData playerSettings)
        {
            if (currentSetName != "preview")
                Setup(playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet, true);
        }


        public void GetOffline()
        {
        }

        /// <summary>
        /// Returns the current loadout's stored set string, or empty when player settings aren't
        /// loaded.
        /// </summary>
        public string CurrentLoadoutSet()
        {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
                return playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet;
            else
                return string.Empty;
        }

        public string StringifyCurrentSet()
        {
            return StringifySet(Sets[currentSetName]);
        }

        /// <summary>
        /// Serializes only the base fields. ActiveItems is the set's own list, not a copy, so
        /// ApplyLoadoutArmorSet also rewrites the armor entries inside the passed set.
        /// </summary>
        public string StringifySet(CustomizationSet set)
        {
            BaseCustomizationSet baseSet = new BaseCustomizationSet();
            baseSet.ActiveItems = set.ActiveItems;
            ApplyLoadoutArmorSet(ref baseSet.ActiveItems);
            baseSet.HairColorFactor = set.HairColorFactor;
            baseSet.BeardColorFactor = set.BeardColorFactor;
            baseSet.IsFemaleGender = set.IsFemaleGender;
            baseSet.AnimControllerGroup = set.AnimControllerGroup;
            return Newtonsoft.Json.JsonConvert.SerializeObject(baseSet);
        }

        public string CurrentSetName
        {
            get { return currentSetName; }
        }

        /// <summary>
        /// Switches to setName, serializes that set with the loadout armor applied, stores the JSON
        /// in the current loadout and sends all loadouts to PlayFab user data. updateNetwork is
        /// forwarded to SetUserData.
        /// </summary>
        public void ChangeSet(string setName, bool updateNetwork)
        {
            currentSetName = setName;


            string json = StringifyCurrentSet();
		
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet = json;
            PlayFabManager.Instance.SetUserData("Loadouts", Newtonsoft.Json.JsonConvert.SerializeObject(playerSettings.Loadouts), updateNetwork);
        }

        /// <summary>
        /// Returns null for strings not starting with '{' (plain set names) and for JSON that fails
        /// to parse. Setup relies on null to treat its argument as a name.
        /// </summary>
        public static BaseCustomizationSet DeserializeSet(string s)
        {
            if (s.Length > 0 && s[0] == '{')
            {
                BaseCustomizationSet set = null;
                try
                {
                    set = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseCustomizationSet>(s);
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
					Debug.LogWarning($"{nameof(Customization)}.{nameof(DeserializeSet)}() {ex.Message}");
				}

                return set;
            }
            else
                return null;
        }

        /// <summary>
        /// If the active items hold a skin uid for this key that the item lists and the skin data
        /// knows, rewrites every "m_Customization_Set" material in the item's objects to end with
        /// the skin's prefix.
        /// </summary>
        void ApplySkin(CustomizationCharacter.BodyPart.BodyPartItem item, List<string> activeItems, CustomizationSet customSet, string skinKey)
        {
            // skinKey is "::BodySkin::" or "::LegsSkin::"; the first active item containing it is
            // taken.
            string skinUid = activeItems.Find(x => x.Contains(skinKey));

            if (!string.IsNullOrEmpty(skinUid) && item.Skins.Contains(skinUid))
            {
                SkinDataItem skin = skinItems.Find(x => x.Uid == skinUid);
                if (skin != null)
                {
                    foreach (string k in item.Objects.Keys)
                    {
                        var mats = customSet.Objects[k].Materials;

                        for (int i = 0; i < mats.Count; i++)
                        {
                            string mat = mats[i];
                            if (mat.Contains("m_Customization_Set"))
                            {
                                // Cuts off an existing "_skin" suffix first, so repeated skin
                                // changes replace the suffix instead of stacking new ones.
                                int skinIndex = mat.IndexOf("_skin");
                                if (skinIndex >= 0)
                                    mat = mat.Substring(0, skinIndex);
                                mat += skin.Prefix;
                                mats[i] = mat;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// For each active item of the body part, copies its objects into the set, overwriting
        /// entries with the same key, then applies any body or legs skin and merges its tattoos.
        /// List order decides which item wins a shared key.
        /// </summary>
        void MergeObjects(CustomizationCharacter.BodyPart bodyPart, List<string> activeItems, CustomizationSet customSet)
        {
            foreach (CustomizationCharacter.BodyPart.BodyPartItem item in bodyPart.Items)
            {
                bool active = activeItems.Contains(item.Uid);

                if (active)
                {
                    if (!customSet.Objects.Equals(item.Objects))
                    {
                        foreach (string k in item.Objects.Keys)
                        {
                            customSet.Objects[k] = item.Objects[k].Copy();
                        }
                    }

                    if (item.Uid.Contains("BodyArmor::"))
                    {
                        ApplySkin(item, activeItems, customSet, "::BodySkin::");
                    }
                    else
                    if (item.Uid.Contains("LegsArmor::"))
                    {
                        ApplySkin(item, activeItems, customSet, "::LegsSkin::");
                    }

                    customSet.Tattoos.Merge(item.Tattoos);
                }
            }
        }



        public Color GetBeardColor(float value)
        {
            return GetColorFromGradient(beardGradient, value);
        }
        
        public Color GetHairColor(float value)
        {
            return GetColorFromGradient(hairGradient, value);
        }
        
        /// <summary>
        /// Samples row 0 at a position scaled by value. For a 256-pixel gradient, 0.5 gives
        /// floor(255 × 0.5) = 127, 1.5 clamps to 255 and negative values clamp to 0.
        /// </summary>
        private Color GetColorFromGradient(Texture2D gradient, float value)
        {
            var index = Mathf.Clamp(Mathf.FloorToInt((gradient.width - 1) * value), 0, gradient.width - 1);
            return gradient.GetPixel(index, 0);
        }


        #region Manage equipment

        /// <summary>
        /// For each slot key in the loadout's ArmorSet, makes sure an item with "key::" exists and
        /// overwrites every such item with the loadout's value. For example, ArmorSet {BodyArmor:
        /// "BodyArmor::X"} turns "BodyArmor::Y" into "BodyArmor::X", and adds it if no body armor
        /// was listed.
        /// </summary>
        private void ApplyLoadoutArmorSet(ref List<string> activeItems)
        {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            PlayerSettingsData.LoadoutData loadout = playerSettings.Loadouts[playerSettings.CurrentLoadout];

            foreach (var keyPair in loadout.ArmorSet)
            {
                string armor = activeItems.Find(s => s.Contains(keyPair.Key + "::"));
                if (string.IsNullOrEmpty(armor))
                {
                    activeItems.Add(keyPair.Value);
                }

                for (int i = 0; i < activeItems.Count; i++)
                {
                    if (activeItems[i].Contains(keyPair.Key + "::"))
                    {
                        activeItems[i] = keyPair.Value;
                    }
                }
            }
        }
        #endregion

        #region Model

        /// <summary>
        /// Returns null when no active item contains the prefix; Setup then falls back to the set's
        /// Name.
        /// </summary>
        private string GetCharacterName(BaseCustomizationSet set)
        {
            return set.ActiveItems.Find(s => s.Contains(characterNamePrefix));
        }

        /// <summary>
        /// Builds a path such as Prefabs/Character/Character_A/p_Character_A_Local (or _Network)
        /// from currentCharacterName, so that field must be set before calling.
        /// </summary>
        private Transform LoadCharacter(bool local)
        {
            string name = "p_" + currentCharacterName + (local ? "_Local" : "_Network");
            string path = prefabPath + "/" + currentCharacterName + "/" + name;
            
            if (isPreview)
            {
                if (previewCache.ContainsKey(path))
                {
                    return previewCache[path];
                }
                else
                {
                    var model = Resources.Load<Transform>(path);
                    previewCache.Add(path, model);
                    return model;
                }
            }
			if (useCustomizationFactory)
			{
				return CustomizationFactory.GetCharacter(path);
			}
			return Resources.Load<Transform>(path);
        }

        /// <summary>
        /// Replaces the network model and, when a local container exists, the local model with
        /// fresh instances of the current character's prefabs. If a prefab is missing, the old
        /// model stays.
        /// </summary>
        private void LoadCharacter()
        {
            Transform prefab = LoadCharacter(false);
            if (prefab != null)
            {
                foreach (Transform t in networkModelContainer)
                {
                    if (t.name.Contains(characterNamePrefix))
                    {
                        // Destroy is deferred to the end of the frame, so detaching removes the
                        // old model from the container at once.
                        t.parent = null;
                        Destroy(t.gameObject);
                    }
                }
                networkModel = Instantiate(prefab, networkModelContainer, false);
                if (isPreview)
                {
                    // Only direct children get the container's layer and renderer settings.
                    foreach (Transform t in networkModel)
                    {
                        t.gameObject.layer = networkModelContainer.gameObject.layer;
                        SkinnedMeshRenderer renderer = t.GetComponent<SkinnedMeshRenderer>();
                        if (renderer != null)
                        {
                            renderer.quality = SkinQuality.Bone4;
                            if (lightProbesOff) renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        }
                    }
                }
            }

            if (localModelContainer != null)
            {
                prefab = LoadCharacter(true);
                if (prefab != null)
                {
                    foreach (Transform t in localModelContainer)
                    {
                        if (t.name.Contains(characterNamePrefix))
                        {
                            t.parent = null;
                            Destroy(t.gameObject);
                        }
                    }
                    localModel = Instantiate(prefab, localModelContainer, false);
                }
            }
        }

        #endregion


        /// <summary>
        /// setName may be a registered set name or a JSON set. The work below runs only on the
        /// first call, on a changed name, or when updateAnyway is set. network marks a remote
        /// player, whose JSON is applied as given without the local loadout armor. AI stores the
        /// result in slot custom0.
        /// </summary>
        public void Setup(string setName, bool updateAnyway = false, bool network = false, bool AI = false)
        {
            if (PlayFabManager.Instance == null)
            {
                return;
            }

            BaseCustomizationSet customSet = DeserializeSet(setName);
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings == null)
            {
                return;
            }
			// A local JSON set is always stored under the current loadout's custom slot, so the
			// change check compares against that slot name.
			if (customSet != null && !network)
			{
				setName = custumSetName + playerSettings.CurrentLoadout;
			}

			if (!setuped || currentSetName != setName || updateAnyway)
			{
				setuped = true;
				if (Sets.Count == 0)
				{
					FillSets();
				}
				if (!PlayFabManager.Instance.TryGetItemInitSettings("Skin", out skinItems))
				{
					Debug.LogWarning($"{nameof(Customization)}.{nameof(Setup)}() can't load {nameof(skinItems)}");
					skinItems = new List<SkinDataItem>();
				}

				CustomizationSet setToApply = null;

				// This path turns a JSON set into a full CustomizationSet: the base fields, the
				// character's default objects and tattoos, then the overrides of each active
				// body-part item.
				if (customSet != null && CharacterData != null)
				{
					CustomizationSet set = new CustomizationSet();
					set.HairColorFactor = customSet.HairColorFactor;
					set.BeardColorFactor = customSet.BeardColorFactor;
					set.ActiveItems = customSet.ActiveItems;
					set.IsFemaleGender = customSet.IsFemaleGender;
					set.AnimControllerGroup = customSet.AnimControllerGroup;

					if (!network)
					{
						ApplyLoadoutArmorSet(ref set.ActiveItems);
					}

					// The character is the first one whose Uid appears among the active items;
					// with no match, the name-lookup path below is used instead.
					CustomizationCharacter character = CharacterData.Characters.Find(c => set.ActiveItems.Contains(c.Uid));
					if (character != null)
					{
						set.Name = character.Uid;
						if (!set.Objects.Equals(character.Objects))
						{
							foreach (string k in character.Objects.Keys)
							{
								set.Objects[k] = character.Objects[k].Copy();
							}
						}
						set.Tattoos.Merge(character.Tattoos);

						MergeObjects(character.Hair, set.ActiveItems, set);
						MergeObjects(character.Beard, set.ActiveItems, set);
						MergeObjects(character.Accessories, set.ActiveItems, set);
						MergeObjects(character.BodyArmor, set.ActiveItems, set);
						MergeObjects(character.LegsArmor, set.ActiveItems, set);

						setToApply = set;

						// Where the built set is stored depends on the caller: the local loadout
						// slot, custom0 for AI, or nowhere for network players, who only update
						// currentSetName.
						if (!network && Sets.ContainsKey(custumSetName + playerSettings.CurrentLoadout))
						{
							currentSetName = setName;
							Sets[custumSetName + playerSettings.CurrentLoadout] = setToApply;
						}
						else if (AI && Sets.ContainsKey(custumSetName + 0))
						{
							currentSetName = custumSetName + 0;
							Sets[custumSetName + 0] = setToApply;
						}
						else if (network)
						{
							currentSetName = setName;
						}
					}
				}

				// Name lookup runs when setName wasn't JSON or no character matched. A set with no
				// active items falls back to the tutor character.
				if (setToApply == null)
				{
					if (Sets.ContainsKey(setName))
					{
						currentSetName = setName;
						setToApply = Sets[currentSetName];
						if (setToApply.ActiveItems.Count == 0)
						{
							setToApply = CharacterData.TutorCharacter;
						}
						else if (setToApply is CustomizationCharacter)
						{
							CustomizationCharacter character = (CustomizationCharacter)setToApply;
							MergeObjects(character.Hair, setToApply.ActiveItems, setToApply);
							MergeObjects(character.Beard, setToApply.ActiveItems, setToApply);
							MergeObjects(character.Accessories, setToApply.ActiveItems, setToApply);
							MergeObjects(character.BodyArmor, setToApply.ActiveItems, setToApply);
							MergeObjects(character.LegsArmor, setToApply.ActiveItems, setToApply);
						}
					}
					else
					{
						Debug.LogWarning($"{nameof(Customization)}.{nameof(Setup)}() unknow setName = " + setName);
					}
				}

				if (setToApply != null)
				{
					if (networkModelContainer == null)
					{
						networkModelContainer = transform;
					}
					// Reloading prefabs happens only when the character name changes; otherwise
					// the existing models are reused and only their parts are updated.
					string newCharacterName = GetCharacterName(setToApply);
					if (setToApply.ActiveItems.Count == 0 || newCharacterName == null)
					{
						newCharacterName = setToApply.Name;
					}

					if (newCharacterName != currentCharacterName)
					{
						currentCharacterName = newCharacterName;
						LoadCharacter();
						if(OnCharacterChanged != null)
                        {
							OnCharacterChanged(currentCharacterName);
						}
					}
					// When no prefab was instantiated in this instance, the container's first
					// child is taken as the model.
					if (networkModel == null)
					{
						networkModel = networkModelContainer.GetChild(0);
					}

					if (localModel == null && localModelContainer != null)
					{
						localModel = localModelContainer.GetChild(0);
					}


					// Finds the first material path whose leading folder is neither the set's name
					// nor "#". It serves as a second folder to try when a material is missing
					// under the set's own name.
					string backupTexString = string.Empty;
					foreach (KeyValuePair<string, CustomizationSet.CustomizationObject> keyPair in setToApply.Objects)
					{
						foreach (string mName in keyPair.Value.Materials)
						{
							string[] path = mName.Split('/');
							if (path.Length > 0 && path[0] != setToApply.Name && path[0] != "#")
							{
								backupTexString = path[0];
								break;
							}
						}
						if (backupTexString != string.Empty) break;
					}

					const string overlayShaderPrefix = "OverlayColor";

					foreach (KeyValuePair<string, CustomizationSet.CustomizationObject> keyPair in setToApply.Objects)
					{
						// Each object is applied to the local or the network model by its IsLocal
						// flag and skipped when that model is missing.
						Transform model = keyPair.Value.IsLocal ? localModel : networkModel;
						if (model == null)
						{
							continue;
						}
						Transform part = model.Find(keyPair.Key);
						if (part != null)
						{
							SkinnedMeshRenderer renderer = part.GetComponent<SkinnedMeshRenderer>();
							PerRendererData data = renderer.GetComponent<PerRendererData>();
							var tatooVector = Vector4.zero;
							if (data != null)
							{
								data.SetMeshRender = renderer;

								// Up to four tattoo floats fill the x, y, z and w of tatooVector
								// in order.
								if (data != null && setToApply.Tattoos.ContainsKey(keyPair.Key))
								{
									List<float> tattPositions = setToApply.Tattoos[keyPair.Key];
									for (int i = 0; i < tattPositions.Count; i++)
									{
										tatooVector[i] = tattPositions[i];
									}
								}
							}

							int numVectors = 0;

							// A mesh path with folders is resolved by loading every mesh in that
							// folder under modelPath and matching by name; a bare name is loaded
							// directly.
							string[] meshPath = keyPair.Value.Mesh.Split('/', '\\');
							if (meshPath.Length > 1)
							{
								string meshName = meshPath[meshPath.Length - 1];
								string dir = string.Empty;
								for (int i = 0; i < meshPath.Length - 1; i++)
								{
									dir += "/" + meshPath[i];
								}
								Mesh[] meshes = useCustomizationFactory ? CustomizationFactory.GetMeshes(modelPath + dir) : Resources.LoadAll<Mesh>(modelPath + dir);
								foreach (Mesh m in meshes)
								{
									if (m.name == meshName)
									{
										// Preview and local parts share the loaded mesh. Network
										// parts get their own mesh instance, and numVectors
										// records its vertex count for skinnedMeshManager.
										if (isPreview || keyPair.Value.IsLocal)
										{
											renderer.sharedMesh = m;
										}
										else
										{
											numVectors = m.vertexCount;
											renderer.sharedMesh = Instantiate(m);
										}
										break;
									}
								}
							}
							else
							{
								renderer.sharedMesh = useCustomizationFactory ? CustomizationFactory.GetMesh(modelPath + "/" + keyPair.Value.Mesh) : Resources.Load<Mesh>(modelPath + "/" + keyPair.Value.Mesh);
							}

							Material[] materials = new Material[keyPair.Value.Materials.Count];
							string backupTexture = setToApply.Name;

							for (int i = 0; i < materials.Length; i++)
							{
								string materialName = keyPair.Value.Materials[i];

								// "#" in a material name stands for the current folder, first the
								// set's name and on a retry backupTexString.
								materialName = materialName.Replace("#", backupTexture);


								Material exists = null;
								// Reuses a material already on the renderer when its name, without
								// " (Instance)" and prefixed by the set's name, equals the
								// requested path.
								foreach (Material m in renderer.sharedMaterials)
								{
									if (m == null)
									{
										continue;
									}
									string existingName = m.name.Replace(" (Instance)", string.Empty);
									existingName = setToApply.Name + "/" + existingName;
									if (existingName == materialName)
									{
										exists = m;
										break;
									}
								}
								if (exists != null)
								{
									materials[i] = exists;
								}
								else
								{
									materials[i] = useCustomizationFactory ? CustomizationFactory.GetMaterial(materialPath + "/" + materialName) : Resources.Load<Material>(materialPath + "/" + materialName);
									// When a load under the set's name fails, the same index is
									// retried once with backupTexString. A second failure leaves
									// the slot null because backupTexture no longer equals the
									// set's name.
									if (materials[i] == null && backupTexture == setToApply.Name && backupTexString != string.Empty)
									{
										backupTexture = backupTexString;
										i -= 1;
										continue;
									}
								}

								if (data != null)
								{
									Material mat = materials[i];
									if (mat != null)
									{
										// Only overlay-shader materials on renderers named with
										// "hair" or "beard" receive a gradient color; a missing
										// gradient leaves DataColor unchanged.
										if (mat.shader.name.Contains(overlayShaderPrefix))
										{
											if (renderer.name.Contains("hair"))
											{
												if (hairGradient != null)
												{
													Color hairColor = GetColorFromGradient(hairGradient, setToApply.HairColorFactor);
													data.DataColor = hairColor;
												}
											}
											else if (renderer.name.Contains("beard"))
											{
												if (beardGradient != null)
												{
													Color beardColor = GetColorFromGradient(beardGradient, setToApply.BeardColorFactor);
													data.DataColor= beardColor;
												}
											}
										}
									}
								}

								// Resets the folder so each material index starts with the set's
								// name again.
								backupTexture = setToApply.Name;
							}

							if (data != null)
							{
								// In preview, a previously set tattoo vector is overwritten even
								// with zero, which clears old tattoos. Elsewhere only a non-zero
								// vector is written.
								if (isPreview && data.DataVector != Vector4.zero)
								{
									data.DataVector = tatooVector;
								}
								else if (tatooVector != Vector4.zero)
								{
									data.DataVector = tatooVector;
								}
							}

							renderer.materials = materials;

							// A part with no materials or no mesh is hidden instead of drawing
							// with stale data.
							renderer.enabled = materials.Length > 0 && renderer.sharedMesh != null;

							// Only instanced meshes on direct children of a network model are
							// registered, since numVectors is non-zero only for those.
							if (renderer.enabled && network && renderer.transform.parent == networkModel && !isPreview && skinnedMeshManager != null && numVectors > 0)
							{
								skinnedMeshManager.AddSkinnedMeshes(renderer, data, numVectors);
							}
						}
					}
				}
			}
		}
    }
}
