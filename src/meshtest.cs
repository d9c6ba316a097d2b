/*
 * Gives the skinned renderer its own instantiated copy of newBody and destroys that copy on
 * destroy.
 */
using UnityEngine;
public class meshtest: MonoBehaviour
{


	public Mesh newBody;
    public SkinnedMeshRenderer body;

    Mesh mesh;
    void Start()
    {
        body.sharedMesh = (Mesh)Object.Instantiate(newBody);

    }

    void Update()
    {

    }

    void OnDestroy()
    {

        Destroy(body.sharedMesh);

    }


}
