/*
 * Shows a rotating weapon model in the menu and dresses it in a skin by swapping materials loaded
 * from Resources. Both UpdateView overloads find the gun prefab by id through WeaponFactory and
 * build the material folder from its bl_Gun typeOfGun. One overload takes the skin directly; the
 * other looks up the skin set on that weapon in the player's PlayFab settings, then finds it in
 * the "Skin" catalog. ApplySkin maps each renderer's current material to the skinned one by name.
 * Update spins the model while AutoRotation is on, and the rotation captured in Awake stays
 * readable through OriginalRotation.
 */
using System.Collections.Generic;
using EvmeTra.Game;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class GunPreview : MonoBehaviour
    {
        [SerializeField]
        private Vector3 rotationVelocity = Vector3.zero;

        private bool autoRotation = true;
        public bool AutoRotation
        {
            get { return autoRotation; }
            set { autoRotation = value; }
        }

        private Quaternion originalRotation = Quaternion.identity;

        private void Awake()
        {
            originalRotation = transform.localRotation;
        }

        /// <summary>
        /// Covers inactive children too. Reading renderer.material gives an instance whose name
        /// ends in " (Instance)", so that suffix and anything from "_skin" onward are dropped
        /// before the skin's Prefix is appended. For example, "Rifle_skin2 (Instance)" with a
        /// Prefix of "_skin7" loads path + "Rifle_skin7". When no such material exists, the
        /// renderer keeps its current one.
        /// </summary>
        private void ApplySkin(string path, SkinDataItem skinDataItem)
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);

            foreach (var renderer in renderers)
            {
                string matName = renderer.material.name.Replace(" (Instance)", string.Empty);
                int idx = matName.IndexOf("_skin");
                if (idx >= 0)
                {
                    matName = matName.Substring(0, idx);
                }

                matName += skinDataItem.Prefix;
                
                var mat = Resources.Load<Material>(path + matName);
                if (mat != null)
                {
                    renderer.material = mat;
                }
            }
        }

        public void UpdateView(int GunID, SkinDataItem skinDataItem)
        {
            string materialLoad = string.Empty;
            var go = WeaponFactory.GetGun(GunID);
            if (go != null)
            {
                bl_Gun g = go.GetComponent<bl_Gun>();
                materialLoad = "Materials/Weapons/" + g.typeOfGun + "/";
            }

            // Nothing is applied when the gun id has no prefab or no skin is given.
            if (materialLoad != string.Empty && skinDataItem != null)
            {
                ApplySkin(materialLoad, skinDataItem);
            }
        }

        public void UpdateView(int GunID)
        {
            string materialLoad = string.Empty;
            var go = WeaponFactory.GetGun(GunID);
            if (go != null)
            {
                bl_Gun g = go.GetComponent<bl_Gun>();
                materialLoad = "Materials/Weapons/"+g.typeOfGun+"/";
            }

            if (materialLoad == string.Empty)
            {
                return;
            }

            PlayerSettingsData playerSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettingsData != null)
            {
                // Returns without changes when there are no player settings, the player has no
                // state for this gun, or no catalog skin matches its SkinUid.
                WeaponState weapon = playerSettingsData.Weapons.Find(x => x.GunID == GunID);
                if (weapon != null)
                {
                    var skins = new List<SkinDataItem>();
                    bool hasItems = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<SkinDataItem>("Skin", out skins);

                    if (!hasItems)
                    {
                        Debug.LogWarning("EquipmentSkinsController._OnEnable() can't load items");
                        return;
                    }

                    var item = skins.Find(x => x.Uid == weapon.SkinUid);
                    if (item != null)
                    {
                        ApplySkin(materialLoad, item);
                    }
                }
            }
        }

        public Quaternion OriginalRotation
        {
            get
            {
                return originalRotation;
            }
        }

        /// <summary>
        /// rotationVelocity is in degrees per second, scaled by the frame time; a zero vector skips
        /// the call.
        /// </summary>
        private void Update()
        {
            if (autoRotation && rotationVelocity != Vector3.zero)
            {
                transform.Rotate(Time.deltaTime*rotationVelocity);
            }
        }
    }
}
