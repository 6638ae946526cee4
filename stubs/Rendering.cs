// Stand-in for Unity's rendering (UnityEngine): Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer
// with per-renderer material copies, Material and Shader, Light, ParticleSystem and Sprite as placeholders,
// Texture2D and RenderTexture (ReadPixels reads the blank frame, EncodeToPNG writes a real PNG), and Gizmos,
// whose draw calls the `screen` command lists. Nothing is drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    // The `screen` command shows each renderer on an active object: its object's name, world position,
    // screen position as Camera.main sees it, and its outline's state and colour once they are set.
    public class Renderer : Component, IScreenItem
    {
        private Material[] shared = new Material[0];
        private Material[] instances;

        public bool enabled { get; set; } = true;

        // On first access, copies of the renderer's materials named "<name> (Instance)".
        public Material[] materials
        {
            get => instances ??= Array.ConvertAll(shared, m => new Material(m) { name = m.name + " (Instance)" });
            set
            {
                shared = value;
                instances = null;
            }
        }

        public Material material
        {
            get => materials.Length > 0 ? materials[0] : null;
            set => materials = new[] { value };
        }

        string IScreenItem.ScreenLine()
        {
            var camera = Camera.main;
            var point = camera == null ? Vector3.zero : camera.WorldToScreenPoint(transform.position);
            string screen = point.z > 0 ? string.Format(CultureInfo.InvariantCulture, "on screen ({0:F0}, {1:F0})", point.x, point.y) : "off screen";
            var outline = Array.Find(instances ?? shared, m => m.values.ContainsKey("_SetOutline"));
            return $"{GetType().Name} \"{name}\" at {transform.position} {screen}{(enabled ? "" : " (hidden)")}{(outline == null ? "" : $" outline {outline.values["_SetOutline"]} {outline.values["_OutlineColor"]}")}";
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool loop { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { }

        public Material(Material source)
        {
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        public void SetFloat(string name, float value) => values[name] = value;

        public void SetColor(string name, Color value) => values[name] = value;

        public void SetVector(string name, Vector4 value) => values[name] = value;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public void Play() { }

        public void Stop() { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    // RGB pixels, 3 bytes each, from the bottom row up.
    public class Texture2D : Object
    {
        private readonly int width, height;
        private readonly byte[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        // Copies the rect of the active render target. That is always the blank (black) frame, and a new
        // texture is black already, so its pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Fastest, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    zlib.WriteByte(0);
                    zlib.Write(pixels, y * width * 3, width * 3);
                }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), Crc32(chunk, 4, data.Length + 4));
            png.Write(chunk);
        }

        private static uint Crc32(byte[] bytes, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
            }
            return ~crc;
        }
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { }
    }

    // Each draw call and colour change adds a line; the `screen` command clears, fills and prints them.
    public static class Gizmos
    {
        internal static readonly List<string> drawn = new List<string>();
        private static Color current = Color.white;

        public static Color color
        {
            get => current;
            set
            {
                current = value;
                drawn.Add($"gizmo color {value}");
            }
        }

        public static void DrawWireSphere(Vector3 center, float radius) =>
            drawn.Add(string.Format(CultureInfo.InvariantCulture, "gizmo wire sphere at {0} radius {1}", center, radius));

        public static void DrawRay(Vector3 from, Vector3 direction) =>
            drawn.Add($"gizmo ray from {from} direction {direction}");
    }
}
