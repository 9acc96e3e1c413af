/*
 * Recolours every mesh renderer under this object, including inactive ones, so that they all share
 * one material instead of each holding its own copy.
 */
using UnityEngine;

public class SkinPart : MonoBehaviour
{
    public Material Colorize(Color color)
    {
        Material sharedMat = null;
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            if (sharedMat != null)
            {
                Destroy(mr.material);
                mr.sharedMaterial = sharedMat;
            }
            else
            {
                // The first renderer supplies the base material, and the factory builds the
                // coloured shared material from it. Later renderers reuse that material.
                sharedMat = PrefabFactory.Instance.SkinMaterial(color, mr.material);
                Destroy(mr.material);
                mr.sharedMaterial = sharedMat;
            }
        }
        // Returns null when no renderers exist. The returned material can be passed to
        // ShareMaterial on other parts so that they match.
        return sharedMat;
    }


    public void ShareMaterial(Material sharedMaterial)
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            Destroy(mr.material);
            mr.sharedMaterial = sharedMaterial;
        }
    }

    void OnDestroy()
    {
        
    }
}
