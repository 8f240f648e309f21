// Stand-in for UnityEngine.WWWForm (Unity engine): form fields encoded as Unity does (url-encoded, or multipart with binary data).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	/// <summary>
	/// Keeps fields in the order they were added and encodes them on each read of data: url-encoded
	/// unless binary data was added, otherwise as multipart with the boundary named in headers.
	/// </summary>
	public sealed class WWWForm {
		readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
		bool m_Multipart;
		/// <summary>
		/// Fixed, unlike Unity, which makes a random boundary for each form.
		/// </summary>
		readonly string m_Boundary = "----UnityFormBoundary7MA4YWxkTrZu0gW";

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, null)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
			m_Multipart = true;
			m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers {
			get {
				return new Dictionary<string, string> {
					{ "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
				};
			}
		}

		public byte[] data {
			get {
				var ms = new MemoryStream();
				if (!m_Multipart) {
					for (int i = 0; i < m_Fields.Count; i++) {
						if (i > 0) ms.WriteByte((byte)'&');
						Write(ms, WWW.EscapeURL(m_Fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_Fields[i].data)));
					}
					return ms.ToArray();
				}
				foreach (var f in m_Fields) {
					Write(ms, "--" + m_Boundary + "\r\n");
					if (f.fileName == null) Write(ms, "Content-Disposition: form-data; name=\"" + f.name + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
					else Write(ms, "Content-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
					ms.Write(f.data, 0, f.data.Length);
					Write(ms, "\r\n");
				}
				Write(ms, "--" + m_Boundary + "--\r\n");
				return ms.ToArray();
			}
		}
		static void Write(MemoryStream ms, string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
	}
}
