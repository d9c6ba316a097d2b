/*
 * Holds a character's appearance: gender, hair and beard colour factors, active item ids and an
 * animation controller group, plus tattoos, per-slot mesh and material objects and a name. CopyTo
 * copies only the base fields, and CustomizationObject.Copy duplicates one object entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.Game.Player
{
    public class BaseCustomizationSet
    {
        public bool IsFemaleGender;
        public float HairColorFactor = 0.5f;
        public float BeardColorFactor = 0.5f;
        public List<string> ActiveItems = new List<string>();
        public int AnimControllerGroup = -1;
        /// <summary>
        /// Overwrites the target's base fields with this set's values. ActiveItems is replaced, not
        /// merged. Tattoos, Objects and Name are not copied even when both sets are
        /// CustomizationSet.
        /// </summary>
        public void CopyTo(BaseCustomizationSet set)
        {
            // Copying onto the same object would clear the shared ActiveItems list before AddRange
            // reads it, leaving it empty.
            if (Equals(set))
                return;

            set.HairColorFactor = HairColorFactor;
            set.BeardColorFactor = BeardColorFactor;

            set.ActiveItems.Clear();
            set.ActiveItems.AddRange(ActiveItems);
            set.IsFemaleGender = IsFemaleGender;
            set.AnimControllerGroup = AnimControllerGroup;
        }
    }

    public class CustomizationSet : BaseCustomizationSet
    {
        public class CustomizationObject
        {
            public bool IsLocal;
            public List<string> Materials = new List<string>();
            public string Mesh = string.Empty;

            public CustomizationObject Copy()
            {
                var result = new CustomizationObject();
                result.IsLocal = this.IsLocal;
                result.Mesh = this.Mesh;
                // Filling a new list gives the copy its own Materials list, so later changes to
                // either list do not affect the other.
                result.Materials.AddRange(this.Materials);
                return result;
            }
        }


        public Dictionary<string, List<float>> Tattoos = new Dictionary<string, List<float>>();
        public Dictionary<string, CustomizationObject> Objects = new Dictionary<string, CustomizationObject>();
        public string Name = string.Empty;


        public CustomizationSet() { }
        public CustomizationSet(string name)
        {
            Name = name;
        }

    }
}
