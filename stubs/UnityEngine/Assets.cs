// Stand-in for the Unity engine: assets (Material, Shader, textures, Mesh, TextAsset). They hold their values;
// textures keep their pixels in an array. Each asset made is listed for Resources.FindObjectsOfTypeAll.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Assets only hold the values set on them, and AssetList keeps weak references to them so that
	/// Live yields those not yet collected or destroyed, pruning dead entries whenever an add finds
	/// the count one short of a multiple of 256.
	/// </summary>
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	internal static class AssetList
	{
		static readonly List<WeakReference<Object>> assets_ = new List<WeakReference<Object>>();

		internal static void Add(Object asset)
		{
			if (assets_.Count % 256 == 255)
				assets_.RemoveAll(w => !w.TryGetTarget(out Object o) || Object.IsNull(o));
			assets_.Add(new WeakReference<Object>(asset));
		}

		internal static IEnumerable<Object> Live()
		{
			foreach (WeakReference<Object> w in assets_.ToArray())
				if (w.TryGetTarget(out Object o) && !Object.IsNull(o))
					yield return o;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();
		static readonly HashSet<string> keywords_ = new HashSet<string>();

		Shader(string name)
		{
			this.name = name;
			AssetList.Add(this);
		}

		// Every name is found: the shader is a named placeholder (the same one for the same name).
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			if (!shaders_.TryGetValue(name, out Shader shader))
				shaders_[name] = shader = new Shader(name);
			return shader;
		}

		public static void EnableKeyword(string keyword) { keywords_.Add(keyword); }
		public static void DisableKeyword(string keyword) { keywords_.Remove(keyword); }
	}

	public class Material : Object
	{
		Dictionary<string, float> floats_ = new Dictionary<string, float>();
		Dictionary<string, Color> colors_ = new Dictionary<string, Color>();

		// The source of a shader, as Unity 4 accepts: its name is taken from 'Shader "name"'.
		public Material(string contents)
		{
			int start = contents == null ? -1 : contents.IndexOf('"');
			int end = start < 0 ? -1 : contents.IndexOf('"', start + 1);
			shader = Shader.Find(end > start ? contents.Substring(start + 1, end - start - 1) : "Diffuse");
			AssetList.Add(this);
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			AssetList.Add(this);
		}

		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
			AssetList.Add(this);
		}

		public Shader shader { get; set; }
		public string[] shaderKeywords { get; set; } = new string[0];
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
		public Vector2 mainTextureOffset { get; set; }

		public void SetFloat(string propertyName, float value) { floats_[propertyName] = value; }
		public void SetColor(string propertyName, Color color) { colors_[propertyName] = color; }

		/// <summary>
		/// Always reports success here, while Unity returns false when the pass should not be
		/// rendered.
		/// </summary>
		public bool SetPass(int pass) { return true; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			shader = mat.shader;
			shaderKeywords = (string[])mat.shaderKeywords.Clone();
			mainTexture = mat.mainTexture;
			mainTextureScale = mat.mainTextureScale;
			mainTextureOffset = mat.mainTextureOffset;
			floats_ = new Dictionary<string, float>(mat.floats_);
			colors_ = new Dictionary<string, Color>(mat.colors_);
		}
	}

	public class Texture : Object
	{
		internal Texture() { AssetList.Add(this); }

		public virtual int width { get; internal set; }
		public virtual int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels_;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		/// <summary>
		/// The mipmap argument is ignored here; Unity would give the texture a chain of mipmap
		/// levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}

		public TextureFormat format { get; private set; }

		void Resize(int w, int h)
		{
			width = Math.Max(0, w);
			height = Math.Max(0, h);
			pixels_ = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels_[y * width + x] = color;
		}

		// Nothing is drawn, so what is read from the screen (or RenderTexture.active) is opaque black.
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int y = 0; y < (int)source.height; ++y)
				for (int x = 0; x < (int)source.width; ++x)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
		}

		// A real PNG (8-bit RGBA) of the pixels.
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; --y)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; ++x)
				{
					Color c = pixels_[y * width + x];
					raw.WriteByte(ToByte(c.r));
					raw.WriteByte(ToByte(c.g));
					raw.WriteByte(ToByte(c.b));
					raw.WriteByte(ToByte(c.a));
				}
			}
			var zipped = new MemoryStream();
			using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
				raw.WriteTo(z);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, width);
			BigEndian(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", zipped.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Takes the size of a PNG or JPEG; the stand-in decodes no pixels (they become blank).
		public bool LoadImage(byte[] data)
		{
			if (!ImageSize(data, out int w, out int h))
				return false;
			Resize(w, h);
			return true;
		}

		internal static bool ImageSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null)
				return false;
			if (data.Length >= 24 && data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length;)
				{
					if (data[i] != 0xFF)
						return false;
					int marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		static byte ToByte(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f); }

		static void BigEndian(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] head = new byte[8];
			BigEndian(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			png.Write(head, 0, 8);
			png.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in head.Skip(4).Concat(data))
			{
				crc ^= b;
				for (int k = 0; k < 8; ++k)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] tail = new byte[4];
			BigEndian(tail, 0, (int)~crc);
			png.Write(tail, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; set; }
		public static RenderTexture active { get; set; }
	}

	public class Mesh : Object
	{
		public Mesh() { AssetList.Add(this); }
	}

	public class TextAsset : Object
	{
		readonly byte[] bytes_;

		internal TextAsset(byte[] bytes)
		{
			bytes_ = bytes;
			AssetList.Add(this);
		}

		public byte[] bytes { get { return (byte[])bytes_.Clone(); } }

		public string text
		{
			get
			{
				bool bom = bytes_.Length >= 3 && bytes_[0] == 0xEF && bytes_[1] == 0xBB && bytes_[2] == 0xBF;
				return bom ? Encoding.UTF8.GetString(bytes_, 3, bytes_.Length - 3) : Encoding.UTF8.GetString(bytes_);
			}
		}

		public override string ToString() { return text; }
	}
}
