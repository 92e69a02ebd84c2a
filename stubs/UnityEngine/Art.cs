// Stand-in for Unity's art, sound and animation classes: blank placeholders that keep their values (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object
{
    public int width { get; set; } = 1;
    public int height { get; set; } = 1;
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    Texture2D() { }
}

public class Sprite : Object { }

public class Shader : Object
{
    /// <summary>
    /// Any name gives a new shader here, unlike Unity, which returns null for a shader it cannot
    /// find.
    /// </summary>
    public static Shader Find(string name) { return new Shader { name = name }; }
}

public class Material : Object
{
    readonly Dictionary<string, object> theValues = new Dictionary<string, object>();
    public Shader shader { get; set; }
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source) { shader = source.shader; name = source.name; theValues = new Dictionary<string, object>(source.theValues); }
    Material() { }
    T Get<T>(string key, T fallback) { return theValues.TryGetValue(key, out object v) && v is T t ? t : fallback; }
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public void SetFloat(string name, float value) { theValues[name] = value; }
    public float GetFloat(string name) { return Get(name, 0f); }
    public void SetColor(string name, Color value) { theValues[name] = value; }
    public Color GetColor(string name) { return Get(name, Color.white); }
    public void SetTextureOffset(string name, Vector2 value) { theValues[name + "_ST.offset"] = value; }
    public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
    public void SetTextureScale(string name, Vector2 value) { theValues[name + "_ST.scale"] = value; }
}

public class Mesh : Object
{
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public int[] triangles { get; set; } = new int[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public Color[] colors { get; set; } = new Color[0];
    public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
    public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
    /// <summary>
    /// submesh is ignored here, while Unity sets the triangles of that submesh only.
    /// </summary>
    public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
    /// <summary>
    /// Channels other than 0 are dropped here, where Unity keeps them as the further UV sets.
    /// </summary>
    public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
    /// <summary>
    /// Reading mesh returns the shared mesh itself here, unlike Unity, which first gives the filter
    /// its own copy of a shared mesh.
    /// </summary>
    public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
}

public class Renderer : Component
{
    Material theMaterial;
    bool theOwnsMaterial;
    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
    public Material sharedMaterial { get { return theMaterial; } set { theMaterial = value; theOwnsMaterial = false; } }
    // like Unity, the first read makes this renderer its own copy of a shared material
    public Material material
    {
        get
        {
            if (theMaterial != null && !theOwnsMaterial)
            {
                theMaterial = new Material(theMaterial) { name = theMaterial.name + " (Instance)" };
                theOwnsMaterial = true;
            }
            return theMaterial;
        }
        set { theMaterial = value; theOwnsMaterial = true; }
    }
}

public class MeshRenderer : Renderer { }


public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public Vector2 size { get; set; } = Vector2.one;
}

public class LineRenderer : Renderer
{
    Vector3[] thePositions = new Vector3[0];
    public int positionCount { get { return thePositions.Length; } set { Array.Resize(ref thePositions, value); } }
    public Vector3 GetPosition(int index) { return thePositions[index]; }
    public void SetPositions(Vector3[] positions) { thePositions = (Vector3[])positions.Clone(); }
}

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

[RequireComponent(typeof(MeshRenderer))]
public class TextMesh : Component
{
    public string text { get; set; } = "";
    public Font font { get; set; }
    public Color color { get; set; } = Color.white;
    public int fontSize { get; set; }
    public TextAnchor anchor { get; set; }
}

public class Font : Object
{
    public Material material { get; set; }
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }
    public void Play() { isPlaying = true; }
    public void Stop() { isPlaying = false; }
}

public class AudioClip : Object
{
    public float length { get; set; } = 1f;
}

public class AudioSource : Behaviour
{
    bool thePlaying;
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool loop { get; set; }
    public bool isPlaying => thePlaying && enabled && gameObject.activeInHierarchy;
    public void Play() { thePlaying = true; }
    public void Stop() { thePlaying = false; }
}

// Remembers the last state played and the last trigger set.
public class Animator : Behaviour
{
    readonly Dictionary<string, object> theParameters = new Dictionary<string, object>();
    public string lastState;
    public string lastTrigger;
    /// <summary>
    /// layer and normalizedTime are ignored here, while Unity starts the state on that layer at
    /// that point.
    /// </summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { lastState = stateName; }
    public void SetTrigger(string name) { lastTrigger = name; theParameters[name] = true; }
    public void SetFloat(string name, float value) { theParameters[name] = value; }
    public float GetFloat(string name) { return theParameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
}
