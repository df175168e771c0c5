using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class GameController : MonoBehaviour
{
    public static GameController instance;

    public string[] chunkFiles; //chunk template files, loaded in order, each chunk under the previous one
    public List<Chunk> chunks = new List<Chunk>();
    public int currentChunk; //index of the chunk the character is in
    public int buildingTheme; //0 rue, 1 embranchement, 2 showroom, 3 immeuble
    public int theme; //index in wallTextures
    public Material shapeMaterial;
    public Texture[] wallTextures;
    public GameObject pushCollider_pref;
    public Character character;
    public bool SAVE_MODE;
    public bool holding;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// A chunk's content lies between y = 0 and y = -top in its own space, so the chunks are laid
    /// one under the other from y = 0 down.
    /// </summary>
    void Start() {
        XmlSerializer serializer = new XmlSerializer(typeof(ChunkTemplate));
        // Each chunk sits one top below the previous one: with tops of 10, chunks start at 0, -10,
        // -20.
        float y = 0;
        for (int i = 0; i < chunkFiles.Length; i++) {
            ChunkTemplate template;
            using (StreamReader reader = new StreamReader(chunkFiles[i])) {
                template = (ChunkTemplate)serializer.Deserialize(reader);
            }
            template.fileName = chunkFiles[i];

            GameObject chunkObject = new GameObject("chunk " + i);
            chunkObject.transform.localPosition = new Vector3(0, y, 0);
            Chunk chunk = chunkObject.AddComponent<Chunk>();
            chunk.template = template;
            chunks.Add(chunk);
            // The template is set and the chunk listed before init.
            chunk.init();
            y -= template.top;
        }
    }

    void FixedUpdate() {
        holding = Input.GetMouseButton(0);
        float y = character.transform.position.y;
        for (int i = 0; i < chunks.Count; i++) {
            float chunkY = chunks[i].transform.position.y;
            // Each chunk holds y in (chunkY - top, chunkY], so with tops of 10, y = -10 is in
            // chunk 1. Outside every chunk, currentChunk keeps its last value.
            if (y <= chunkY && y > chunkY - chunks[i].template.top) {
                currentChunk = i;
            }
        }
    }
}
