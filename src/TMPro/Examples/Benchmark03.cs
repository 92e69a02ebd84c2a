/*
 * Spawns a configurable number of identical "@" text objects at the origin during Start, using
 * either TextMeshPro or the legacy TextMesh component depending on SpawnType. Each object gets the
 * same centred alignment, size 96 and yellow colour, so the two text systems can be compared under
 * equal load.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        /// <summary>
        /// Zero selects TextMeshPro objects; any other value selects legacy TextMesh objects.
        /// </summary>
        public int SpawnType = 0;
        /// <summary>
        /// How many objects Start creates; zero or a negative value creates none.
        /// </summary>
        public int NumberOfNPC = 12;
        /// <summary>
        /// Read only on the legacy branch, where both its material and the font itself are
        /// assigned, so it must be set whenever SpawnType is not zero.
        /// </summary>
        public Font TheFont;


        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Spawn Text Mesh Pro GameObject
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    // Every object is placed at the origin, so all spawned text overlaps in one
                    // spot.
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = @"@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);
                } // Spawn Legacy Text GameObject
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // The legacy TextMesh draws through its Renderer, so the font's material is
                    // assigned there as well as on the font property below.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = @"@";
                }
            }
        }
    }
}
