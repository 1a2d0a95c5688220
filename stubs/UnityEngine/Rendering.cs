// Stand-in for Unity's rendering types (Camera, renderers, Material, Shader, textures, Sprite, Graphics,
// ParticleSystem): keeps values and draws nothing; Camera.main and orthographic conversions are real.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;
        float? fixedAspect;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect
        {
            get => fixedAspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight);
            set => fixedAspect = value;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // Treats the camera as orthographic and unrotated whatever fieldOfView holds, whereas
            // Unity projects through the camera's full transform and projection.
            return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (s.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect, c.y + (s.y / pixelHeight - 0.5f) * 2f * orthographicSize, c.z + s.z);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always true here, whereas Unity reports whether the shader can run on the current
        /// hardware.
        /// </summary>
        public bool isSupported => true;
    }

    public class Material : Object
    {
        class Prop { public string key; public float value; public Texture texture; }

        List<Prop> props = new List<Prop>();
        public Shader shader;
        public HideFlags hideFlags;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }

        Prop Find(string key, bool add)
        {
            foreach (Prop p in props) if (p.key == key) return p;
            if (!add) return null;
            var n = new Prop { key = key };
            props.Add(n);
            return n;
        }

        public void SetFloat(string name, float value) => Find(name, true).value = value;
        public float GetFloat(string name) => Find(name, false)?.value ?? 0f;
        public void SetTexture(string name, Texture value) => Find(name, true).texture = value;
        public Texture GetTexture(string name) => Find(name, false)?.texture;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture { }

    public class RenderTexture : Texture
    {
        public UnityEngine.Rendering.TextureDimension dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
        public bool autoGenerateMips = true;
        public int depth;
        public RenderTextureFormat format;

        public RenderTexture() { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Allocates nothing and reports success regardless, whereas Unity creates the texture on
        /// the GPU.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Builds a fresh texture on each call, whereas Unity hands out textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] materials = new Material[0];

        public Material material
        {
            get
            {
                // Returns the array entry itself, whereas Unity's material property gives the
                // renderer its own copy of the shared material on first access.
                if (materials.Length == 0) materials = new[] { new Material() };
                return materials[0];
            }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
        public SpriteDrawMode drawMode;
    }

    public class SpriteMask : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] values)
        {
            for (int i = 0; i < values.Length && i < positions.Length; i++) positions[i] = values[i];
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public struct ParticleCollisionEvent { }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public class MainModule
        {
            public MinMaxCurve startLifetime = 5f;
        }

        public class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance;
        }

        public class TriggerModule
        {
            public bool enabled;
            public List<Component> colliders = new List<Component>();

            public void SetCollider(int index, Component collider)
            {
                while (colliders.Count <= index) colliders.Add(null);
                colliders[index] = collider;
            }
        }

        MainModule mainModule = new MainModule();
        EmissionModule emissionModule = new EmissionModule();
        TriggerModule triggerModule = new TriggerModule();

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public TriggerModule trigger => triggerModule;
    }
}
