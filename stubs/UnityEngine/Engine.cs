// Stand-in for the Unity engine API: attributes, JsonUtility, Sprite, Canvas, CanvasGroup, RenderTexture, Texture2D.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    // Hands on to Newtonsoft.Json, with the fields Unity writes (no properties).
    public static class JsonUtility
    {
        sealed class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) { return Serialization.Fields(type).Cast<MemberInfo>().ToList(); }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new UnityFields() };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, Settings); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, Settings); }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, Settings); }
    }

    /// <summary>
    /// Here a Sprite can be made with new and holds no image, whereas Unity's Sprite has no public
    /// constructor and is made with Sprite.Create.
    /// </summary>
    public class Sprite : Object { }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Texture : Object
    {
        internal Color[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    // Nothing renders into it: it stays blank.
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
    }

    // Origin at the bottom left, as Unity.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }

        /// <summary>
        /// Coordinates are neither clamped nor wrapped here, unlike Unity, which applies the
        /// texture's wrap mode: an x past the width reads from the next row, and a point outside
        /// the array throws.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        /// <summary>
        /// Does nothing here, since the pixels live only in memory, whereas Unity's Apply uploads
        /// the changes to the GPU.
        /// </summary>
        public void Apply() { }

        // Copies from RenderTexture.active (blank when there is none).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = src == null ? Color.clear : src.pixels[((int)source.y + y) * src.width + (int)source.x + x];
        }

        public byte[] EncodeToPNG()
        {
            var argb = new int[width * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var c = pixels[(height - 1 - y) * width + x];
                    argb[y * width + x] = Color.Byte(c.a) << 24 | Color.Byte(c.r) << 16 | Color.Byte(c.g) << 8 | Color.Byte(c.b);
                }
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (var y = 0; y < height; y++) Marshal.Copy(argb, y * width, data.Scan0 + y * data.Stride, width);
                bitmap.UnlockBits(data);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
