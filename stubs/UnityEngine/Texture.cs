// Stand-in for UnityEngine.Texture and UnityEngine.Texture2D (Unity engine): sizes and pixels, no drawing.
using System;
using System.IO;

namespace UnityEngine {
	public class Texture : Object {
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public Vector2 texelSize { get { return new Vector2(m_Width == 0 ? 0f : 1f / m_Width, m_Height == 0 ? 0f : 1f / m_Height); } }
		/// <summary>
		/// Always zero here, while Unity gives the graphics API's handle.
		/// </summary>
		public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
	}

	public class Texture2D : Texture {
		Color[] m_Pixels;
		byte[] m_Encoded;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) {
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			this.format = format;
		}

		// Pixels are kept only once something reads or writes them.
		Color[] Pixels { get { return m_Pixels ?? (m_Pixels = new Color[m_Width * m_Height]); } }

		public TextureFormat format { get; private set; }
		/// <summary>
		/// Always 1 here, even when mipmaps were asked for.
		/// </summary>
		public int mipmapCount { get { return 1; } }

		// A blank texture standing in for an image of Resources (its size read from the file when there is one).
		internal static Texture2D Placeholder(string name, string file) {
			var t = new Texture2D(64, 64) { name = name };
			if (file != null) try { t.LoadImage(File.ReadAllBytes(file)); } catch (IOException) { }
			return t;
		}

		public Color GetPixel(int x, int y) {
			if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
			x = Math.Clamp(x, 0, m_Width - 1); y = Math.Clamp(y, 0, m_Height - 1);
			return Pixels[y * m_Width + x];
		}
		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = color;
		}
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}
		public Color32[] GetPixels32() {
			Color[] p = Pixels;
			var r = new Color32[p.Length];
			for (int i = 0; i < r.Length; i++) r[i] = p[i];
			return r;
		}
		public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void SetPixels32(Color32[] colors) {
			if (colors == null) return;
			Color[] p = Pixels;
			for (int i = 0; i < Math.Min(colors.Length, p.Length); i++) p[i] = colors[i];
		}
		/// <summary>
		/// Empty here, while in Unity Apply uploads the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) {
			m_Width = width; m_Height = height;
			m_Pixels = null;
			return true;
		}
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
		/// <summary>
		/// Empty here, while Unity copies pixels from the active render target into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		public void Compress(bool highQuality) { }

		// Takes the size of a PNG or JPEG image; the pixels stay blank.
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 4) return false;
			if (!ImageSize(data, out int w, out int h)) return false;
			Resize(w, h);
			m_Encoded = data;
			return true;
		}
		/// <summary>
		/// Returns the bytes last given to LoadImage, or an empty array, instead of encoding the
		/// current pixels as Unity does, so SetPixel changes never appear in the output.
		/// </summary>
		public byte[] EncodeToPNG() { return m_Encoded ?? new byte[0]; }
		public byte[] EncodeToJPG() { return m_Encoded ?? new byte[0]; }
		public byte[] EncodeToJPG(int quality) { return EncodeToJPG(); }

		internal static bool ImageSize(byte[] d, out int w, out int h) {
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G') {
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
				int i = 2;
				while (i + 9 < d.Length) {
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}
}
