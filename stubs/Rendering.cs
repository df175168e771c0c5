// Stand-in for the Unity engine's mesh, rendering, collider, sound and input types: plain holders
// of what the game sets, since drawing, physics and the sound device are the engine's own work.
// AudioSource prints the clip it plays; Input's pointer state is set by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;

        // Normals and bounds are the renderer's work.
        public void RecalculateNormals() {
        }

        public void RecalculateBounds() {
        }

        internal Mesh copy() {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.vertices = vertices == null ? null : (Vector3[])vertices.Clone();
            copy.triangles = triangles == null ? null : (int[])triangles.Clone();
            copy.uv = uv == null ? null : (Vector2[])uv.Clone();
            return copy;
        }
    }

    // Each filter, and each copy that Instantiate makes, has its own mesh.
    public class MeshFilter : Component
    {
        public Mesh mesh;

        internal override Component copy() {
            MeshFilter copy = (MeshFilter)base.copy();
            copy.mesh = mesh == null ? null : mesh.copy();
            return copy;
        }
    }

    public class MeshRenderer : Component
    {
        public Material material;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public bool useLightProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage;
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) {
            textures[name] = value;
        }
    }

    public class PolygonCollider2D : Component
    {
        public Vector2[] points;
    }

    public class AudioClip : Object
    {
    }

    // The sound device's stand-in: playing prints the clip's name and volume.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public void Play() {
            Console.WriteLine("sound " + clip.name + " " + volume);
        }
    }

    public static class Input
    {
        // The pointer's buttons, held or not, as the host sets them.
        public static bool[] mouseButtons = new bool[3];

        public static bool GetMouseButton(int button) {
            return mouseButtons[button];
        }
    }

    public static class Debug
    {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public enum ReflectionProbeUsage { Off, BlendProbes }
}
