using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Particles : MonoBehaviour
{
    public static Particles instance;

    public GameObject[] borders; //bricks, side, top, bottom: the kind Shape.updateBorders picks
    public GameObject[] outlines;
    public int poolSize = 100; //copies of each prefab

    public Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

    void Awake() {
        instance = this;
        // One pool of poolSize inactive copies per prefab, keyed by the prefab object itself.
        foreach (GameObject prefab in borders.Concat(outlines)) {
            List<GameObject> pool = new List<GameObject>();
            for (int i = 0; i < poolSize; i++) {
                GameObject copy = GameObject.Instantiate(prefab) as GameObject;
                copy.SetActive(false);
                pool.Add(copy);
            }
            pools[prefab] = pool;
        }
    }

    /// <summary>
    /// Activates a free copy of prefabs[index], or returns null when its pool is used up.
    /// </summary>
    public GameObject showParticle(GameObject[] prefabs, int index) {
        // An inactive copy counts as free; a prefab not listed at Awake throws
        // KeyNotFoundException.
        GameObject copy = pools[prefabs[index]].FirstOrDefault(particle => !particle.activeSelf);
        if (copy != null) {
            copy.SetActive(true);
        }
        return copy;
    }

    public void hideParticle(GameObject copy) {
        // Deactivating returns the copy to its pool.
        copy.SetActive(false);
    }
}
