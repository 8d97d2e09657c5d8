// Stand-in for Unity's renderers, materials, textures and sprites (no registry serves UnityEngine): plain data, nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(string name)
        {
            this.name = name;
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
        public Vector2 mainTextureScale = Vector2.one;

        public Material()
        {
            name = "Material";
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        // Serialized: Instantiate copies the reference, like Unity's m_Materials.
        public Material sharedMaterial;
        // The copy this renderer made for itself; not serialized, so a clone makes its own.
        [System.NonSerialized] Material ownMaterial;

        // Like Unity: the first read replaces the shared material with a copy owned by this renderer.
        public Material material
        {
            get
            {
                if (sharedMaterial == null || !ReferenceEquals(sharedMaterial, ownMaterial))
                {
                    ownMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    ownMaterial.name = ownMaterial.name + " (Instance)";
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
