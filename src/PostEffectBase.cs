/*
 * Camera-bound base for post effects that builds a Material from the assigned shader on first
 * access to _Material, caches it, and destroys it along with the component.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PostEffectBase : MonoBehaviour
{
    public Shader shader;

    private Material _material;
    public Material _Material
    {
        get
        {
            if (_material == null)
            {
                _material = GenerateMaterial(shader);
            }
                
            return _material;
        }
    }

    protected Material GenerateMaterial(Shader shader)
    {
        // A missing or unsupported shader yields null, so _Material tries again on each access.
        if (shader == null)
            return null;

        if (!shader.isSupported)
            return null;

        Material m = new Material(shader);
        m.hideFlags = HideFlags.DontSave;
        if (m)
            return m;

        return null;
        
    }

    void OnDestroy()
    {
        if (_material != null)
            Destroy(_material);
    }

}
