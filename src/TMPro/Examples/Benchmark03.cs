/*
 * In Start, spawns NumberOfNPC text objects at the origin, each showing a yellow "@" at font size
 * 96. SpawnType 0 creates TextMeshPro components; any other value creates Unity's legacy TextMesh
 * drawn with TheFont.
 */
using TMPro;
using UnityEngine;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType = 0;
        public int NumberOfNPC = 12;
        public Font TheFont;
        void Awake()
        {
            
        }

        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                   
                    textMeshPro.text = "@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);
                }
            else
            {
                GameObject go = new GameObject();
                go.transform.position = new Vector3(0, 0, 0);
      
                TextMesh textMeshPro = go.AddComponent<TextMesh>();
                // Legacy TextMesh draws with its font's material, so the renderer's material is
                // set from TheFont; TheFont must be assigned for any SpawnType other than 0.
                textMeshPro.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                textMeshPro.font = TheFont;
                textMeshPro.anchor = TextAnchor.MiddleCenter;
                textMeshPro.fontSize = 96;

                textMeshPro.text = "@";
                textMeshPro.color = new Color32(255, 255, 0, 255);
            }
            }
        }
    }

}
