// Stand-in for Unity's rendering classes (Mesh, MeshFilter, Renderer and its kinds, Material, Shader, textures,
// Sprite, Font, Camera, Light, Skybox, Animator): nothing is drawn. Meshes keep real geometry (normals, bounds and
// combining computed for real), Texture2D keeps real 8-bit pixels, materials keep their properties, cameras and
// lights keep their settings and project points for real. A render leaves its target texture as it was.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[][] subs = { new int[0] };
        internal object owner; // the MeshFilter whose own copy this is (see MeshFilter.mesh)
        internal int version;  // bumped when vertices or triangles change (MeshCollider re-reads then)

        public Bounds bounds { get; set; }
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = Copy(value); version++; } }
        /// <summary>
        /// Normals, uv and colors of any length are kept here. Unity rejects, with an error, an
        /// array whose length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = Copy(value); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Copy(value); } }
        public int subMeshCount { get { return subs.Length; } }
        // All sub-meshes' triangles; setting them makes one sub-mesh and recomputes the bounds, as Unity does.
        public int[] triangles
        {
            get { List<int> t = new List<int>(); foreach (int[] s in subs) t.AddRange(s); return t.ToArray(); }
            // Indices are not checked here. Unity refuses, with an error, triangles that refer to
            // vertices past the end of the vertex array.
            set { subs = new[] { Copy(value) }; version++; RecalculateBounds(); }
        }
        /// <summary>
        /// A sub-mesh index out of range throws here. Unity logs an error and returns an empty
        /// array.
        /// </summary>
        public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public void Clear() { verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0]; subs = new[] { new int[0] }; bounds = new Bounds(); version++; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex gets the sum of its triangles' (area-weighted) face normals, normalized.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        // Appends each instance's chosen sub-mesh, moved by its matrix; one sub-mesh in all, or one per instance.
        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<Vector2> u = new List<Vector2>();
            List<Color> c = new List<Color>();
            List<int[]> s = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int b = v.Count;
                Matrix4x4 t = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (Vector3 p in m.verts) v.Add(t.MultiplyPoint3x4(p));
                for (int i = 0; i < m.verts.Length; i++)
                {
                    n.Add(i < m.norms.Length ? t.MultiplyVector(m.norms[i]).normalized : Vector3.zero);
                    u.Add(i < m.uvs.Length ? m.uvs[i] : Vector2.zero);
                    c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
                }
                int[] tri = (int[])m.subs[ci.subMeshIndex].Clone();
                for (int i = 0; i < tri.Length; i++) tri[i] += b;
                if (mergeSubMeshes) merged.AddRange(tri); else s.Add(tri);
            }
            if (mergeSubMeshes) s.Add(merged.ToArray());
            if (s.Count == 0) s.Add(new int[0]);
            verts = v.ToArray(); norms = n.ToArray(); uvs = u.ToArray(); cols = c.ToArray(); subs = s.ToArray();
            version++;
            RecalculateBounds();
        }

        internal override Object CloneAsset()
        {
            Mesh m = (Mesh)base.CloneAsset();
            m.subs = (int[][])subs.Clone();
            m.owner = null;
            return m;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        // As Unity's: the first read gives this filter its own copy of the shared mesh, later reads give that copy.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) return null;
                if (!ReferenceEquals(sharedMesh.owner, this))
                {
                    Mesh m = (Mesh)sharedMesh.CloneAsset();
                    m.name = sharedMesh.name + " Instance";
                    m.owner = this;
                    sharedMesh = m;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { Material[] m = mats.Length > 1 ? (Material[])mats.Clone() : new Material[1]; m[0] = value; mats = m; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
        // As Unity's: reading gives this renderer its own copies of its materials (made once).
        public Material material
        {
            get { if (mats.Length == 0) return null; Own(); return mats[0]; }
            set { sharedMaterial = value; }
        }
        public Material[] materials { get { Own(); return (Material[])mats.Clone(); } set { sharedMaterials = value; } }
        void Own()
        {
            Material[] m = (Material[])mats.Clone();
            bool changed = false;
            for (int i = 0; i < m.Length; i++)
                if (m[i] != null && !ReferenceEquals(m[i].owner, this))
                {
                    m[i] = new Material(m[i]) { name = m[i].name + " (Instance)", owner = this };
                    changed = true;
                }
            if (changed) mats = m;
        }

        // World-space box around the mesh (a MeshFilter's) or a point at the object's position.
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh m = f != null ? f.sharedMesh : this is SkinnedMeshRenderer ? ((SkinnedMeshRenderer)this).sharedMesh : null;
                // Without a MeshFilter, a LineRenderer or TrailRenderer also gets this zero-size
                // box at its position. Unity's bounds for those cover the line or trail drawn.
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = m.bounds;
                Matrix4x4 t = transform.localToWorldMatrix;
                Bounds b = new Bounds(t.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true;
        public void SetVertexCount(int count) { Vector3[] p = (Vector3[])points.Clone(); Array.Resize(ref p, count); points = p; }
        public void SetPosition(int index, Vector3 position) { Vector3[] p = (Vector3[])points.Clone(); p[index] = position; points = p; }
        public void SetPositions(Vector3[] positions) { Vector3[] p = (Vector3[])points.Clone(); Array.Copy(positions, p, Math.Min(positions.Length, p.Length)); points = p; }
    }

    public class TrailRenderer : Renderer { }

    public class Shader : Object { }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector4> scaleOffsets = new Dictionary<string, Vector4>();
        internal object owner; // the Renderer whose own copy this is (see Renderer.material)
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            scaleOffsets = new Dictionary<string, Vector4>(source.scaleOffsets);
        }
        internal override Object CloneAsset() { return new Material(this); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { Vector4 v = ScaleOffset(); return new Vector2(v.x, v.y); } set { Vector4 v = ScaleOffset(); scaleOffsets["_MainTex"] = new Vector4(value.x, value.y, v.z, v.w); } }
        public Vector2 mainTextureOffset { get { Vector4 v = ScaleOffset(); return new Vector2(v.z, v.w); } set { Vector4 v = ScaleOffset(); scaleOffsets["_MainTex"] = new Vector4(v.x, v.y, value.x, value.y); } }
        Vector4 ScaleOffset() { Vector4 v; return scaleOffsets.TryGetValue("_MainTex", out v) ? v : new Vector4(1, 1, 0, 0); }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; colors.TryGetValue(name, out c); return c; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float f; floats.TryGetValue(name, out f); return f; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; textures.TryGetValue(name, out t); return t; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
    }

    // Real pixels, 8 bits a channel; RGB24 keeps alpha at 1. Apply has nothing to upload.
    public class Texture2D : Texture
    {
        Color32[] px;
        readonly int w, h;
        public readonly TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
            px = new Color32[w * h];
            if (format == TextureFormat.RGB24) for (int i = 0; i < px.Length; i++) px[i].a = 255;
        }
        public override int width { get { return w; } set { } }
        public override int height { get { return h; } set { } }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
            return y * w + x;
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            Color32 c = color;
            if (format == TextureFormat.RGB24) c.a = 255;
            px[y * w + x] = c;
        }
        public Color GetPixel(int x, int y) { return px[Index(x, y)]; }
        public void Apply() { }

        // Copies from the active render texture, which nothing has drawn into: the area becomes black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        internal override Object CloneAsset()
        {
            Texture2D t = (Texture2D)base.CloneAsset();
            t.px = (Color32[])px.Clone();
            return t;
        }
    }

    // No pixels are kept: nothing is ever drawn into a render texture or cube map here.
    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { this.width = height = width; }
    }

    public class Sprite : Object
    {
        // Nothing is drawn: a sprite is only a name over its texture.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture == null ? "" : texture.name }; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;

        static readonly List<Camera> all = new List<Camera>();
        internal override void OnAdded() { all.Add(this); }
        internal override void OnRemoved() { all.Remove(this); }
        // The first enabled camera tagged "MainCamera".
        public static Camera main { get { return all.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        // Camera space as Unity's: looking down -z; the projection is OpenGL's, as Unity reports it.
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }
        public Matrix4x4 projectionMatrix { get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); } }

        // Viewport: (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + 0.5f * l.x / (l.z * t * aspect), 0.5f + 0.5f * l.y / (l.z * t), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 l = new Vector3((position.x * 2 - 1) * t * aspect * position.z, (position.y * 2 - 1) * t * position.z, position.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // Nothing is drawn: the target texture (or cube map) stays as it was.
        public void Render() { }
        /// <summary>
        /// Always true here, and no face is written. Unity returns false when rendering fails.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return true; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Skybox : Behaviour
    {
        public Material material;
    }

    // No animation clips exist here: playing a state animates nothing, but the state played becomes the current one.
    public class Animator : Behaviour
    {
        string state = "";
        /// <summary>
        /// Here the state changes at once and any name is taken. Unity's Animator switches only at
        /// its next update, so reading the state right after Play still gives the old one. Unity
        /// also ignores a state name that cannot be found.
        /// </summary>
        public void Play(string stateName) { state = stateName; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        /// <summary>
        /// Only the exact name passed to Play matches here. Unity's IsName also matches the full
        /// path, such as the layer name, a dot, then the state name.
        /// </summary>
        public bool IsName(string name) { return this.name == name; }
    }
}
