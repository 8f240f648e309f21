// Stand-in for the game server and the CDN (webapp.example, cdn.example): a small HTTP/1.1 server on
// 127.0.0.1 that answers every request from the files under its data folder. Namespace StandIn.Server.
//
// Routing is by path only (any Host header is accepted); a leading "/en" or "/fr" (ServerHost language
// prefix) is removed first. Then, in this order:
//   data/files/<path>        served as it is (CDN files: V2/dlc/localtextV2.csv, imageconfig2.txt, ...)
//   data/api/<path>.json     an API answer (e.g. /quest/entry -> data/api/quest/entry.json); where a file
//                            data/api/<path>@<field>=<value>.json exists for a field sent with that (alphanumeric)
//                            value, that file answers instead (/user/transfer@pass=secret1.json)
//   <path> with an extension 404
//   /web/...                 a small HTML page naming the page
//   anything else            {"res":0,"body":[]}
// In an API answer, before it is sent:
//   a string equal to a name in data/enums.json ("RES_TYPE.USER_DATA") becomes that number;
//   a string "${name}" becomes the query/form field "name" ("${int:name}" as a number, "${int:name+N}" plus N; a member whose field
//   is absent is left out); "${now}" / "${now+N}" is the current unix time (plus N seconds) as a number;
//   an object {"$json": X} becomes the JSON text of X as a string (battleInfo.eneset etc.);
//   an object {"$ints": "name", "size": N, "fill": F} becomes the array of every value of the field "name" as
//   numbers, filled with F up to N elements (a member holding it is left out when the field is absent);
//   an array element naming a field that was sent several times (/present/recv?p=1&p=2) is repeated per value.
// The project copies data/ to ServerData/ beside the built assembly (new GameServer(<bin>/ServerData)).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Server {

public class GameServer : IDisposable {
	readonly string _dataDir;
	TcpListener _listener;
	Dictionary<string, long> _enums;
	volatile bool _running;

	static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions {
		Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public int Port;
	public string BaseUrl;

	public GameServer(string dataDir) {
		_dataDir = Path.GetFullPath(dataDir);
	}

	public void Start() {
		_enums = LoadEnums();
		_listener = new TcpListener(IPAddress.Loopback, 0);
		_listener.Start();
		Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
		BaseUrl = "http://127.0.0.1:" + Port;
		_running = true;
		var listener = _listener;
		Task.Run(() => AcceptLoop(listener));
	}

	public void Dispose() {
		_running = false;
		if (_listener != null) _listener.Stop();
		_listener = null;
	}

	Dictionary<string, long> LoadEnums() {
		var map = new Dictionary<string, long>();
		string file = Path.Combine(_dataDir, "enums.json");
		if (!File.Exists(file)) return map;
		var root = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		foreach (var e in root) {
			foreach (var c in e.Value.AsObject()) map[e.Key + "." + c.Key] = c.Value.GetValue<long>();
		}
		return map;
	}

	async Task AcceptLoop(TcpListener listener) {
		while (_running) {
			TcpClient client;
			try { client = await listener.AcceptTcpClientAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Serve(client));
		}
	}

	void Serve(TcpClient client) {
		using (client) {
			try {
				var stream = client.GetStream();
				stream.ReadTimeout = 10000;
				string head = ReadHead(stream);
				if (head == null) return;
				string[] lines = head.Split("\r\n");
				string[] req = lines[0].Split(' ');
				if (req.Length < 2) return;
				var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var l in lines.Skip(1)) {
					int c = l.IndexOf(':');
					if (c > 0) headers[l.Substring(0, c).Trim()] = l.Substring(c + 1).Trim();
				}
				byte[] body = ReadBody(stream, headers);
				Respond(stream, req[0], req[1], headers, body);
			} catch (Exception) {
			}
		}
	}

	static string ReadHead(Stream s) {
		var buf = new List<byte>();
		while (true) {
			int b = s.ReadByte();
			if (b < 0) return null;
			buf.Add((byte)b);
			int n = buf.Count;
			if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n')
				return Encoding.ASCII.GetString(buf.ToArray(), 0, n - 4);
		}
	}

	static byte[] ReadBody(Stream s, Dictionary<string, string> headers) {
		var ms = new MemoryStream();
		if (headers.TryGetValue("Content-Length", out var len)) {
			CopyBytes(s, ms, int.Parse(len));
		} else if (headers.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked")) {
			while (true) {
				int size = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16);
				if (size == 0) { ReadLine(s); break; }
				CopyBytes(s, ms, size);
				ReadLine(s);
			}
		}
		return ms.ToArray();
	}

	static void CopyBytes(Stream s, Stream to, int count) {
		var buf = new byte[8192];
		while (count > 0) {
			int n = s.Read(buf, 0, Math.Min(buf.Length, count));
			if (n <= 0) throw new IOException("connection closed");
			to.Write(buf, 0, n);
			count -= n;
		}
	}

	static string ReadLine(Stream s) {
		var sb = new StringBuilder();
		int b;
		while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') sb.Append((char)b);
		return sb.ToString();
	}

	void Respond(Stream stream, string method, string target, Dictionary<string, string> headers, byte[] body) {
		// absolute-form target ("http://host/path")
		if (target.StartsWith("http://") || target.StartsWith("https://")) {
			int slash = target.IndexOf('/', target.IndexOf("//") + 2);
			target = slash < 0 ? "/" : target.Substring(slash);
		}
		string query = "";
		int q = target.IndexOf('?');
		if (q >= 0) { query = target.Substring(q + 1); target = target.Substring(0, q); }
		string path = Uri.UnescapeDataString(target);
		if (path == "/en" || path == "/fr") path = "/";
		else if (path.StartsWith("/en/") || path.StartsWith("/fr/")) path = path.Substring(3);

		var fields = ParseQuery(query);
		headers.TryGetValue("Content-Type", out var ctype);
		foreach (var kv in ParseForm(ctype ?? "", body)) if (!fields.ContainsKey(kv.Key)) fields[kv.Key] = kv.Value;
		Func<string, string> first = n => fields.TryGetValue(n, out var l) ? l[0] : null;

		int status = 200;
		string type = "application/json";
		byte[] content;
		string rel = string.Join("/", path.Split('/').Where(p => p.Length > 0 && p != "." && p != ".."));
		string file = Path.Combine(_dataDir, "files", rel);
		string api = Path.Combine(_dataDir, "api", rel + ".json");
		foreach (var kv in fields) {
			string variant = Path.Combine(_dataDir, "api", rel + "@" + kv.Key + "=" + kv.Value[0] + ".json");
			if (rel.Length > 0 && kv.Value[0].All(char.IsLetterOrDigit) && File.Exists(variant)) { api = variant; break; }
		}
		if (rel.Length > 0 && File.Exists(file)) {
			content = File.ReadAllBytes(file);
			type = ContentType(file);
		} else if (rel.Length > 0 && File.Exists(api)) {
			var node = Transform(JsonNode.Parse(File.ReadAllText(api)), fields, first);
			content = Encoding.UTF8.GetBytes(node.ToJsonString(JsonOptions));
		} else if (Path.HasExtension(rel)) {
			status = 404;
			type = "text/plain";
			content = Encoding.UTF8.GetBytes("not found");
		} else if (rel.StartsWith("web/")) {
			type = "text/html; charset=utf-8";
			content = Encoding.UTF8.GetBytes("<html><body><h1>" + WebUtility.HtmlEncode(rel) + "</h1></body></html>");
		} else {
			content = Encoding.UTF8.GetBytes("{\"res\":0,\"body\":[]}");
		}

		var head = new StringBuilder();
		head.Append("HTTP/1.1 ").Append(status).Append(status == 200 ? " OK" : " Not Found").Append("\r\n");
		head.Append("Content-Type: ").Append(type).Append("\r\n");
		head.Append("Content-Length: ").Append(content.Length).Append("\r\n");
		head.Append("Connection: close\r\n\r\n");
		var hb = Encoding.ASCII.GetBytes(head.ToString());
		stream.Write(hb, 0, hb.Length);
		if (method != "HEAD") stream.Write(content, 0, content.Length);
		stream.Flush();
	}

	static string ContentType(string file) {
		switch (Path.GetExtension(file).ToLowerInvariant()) {
			case ".json": return "application/json";
			case ".csv": case ".txt": return "text/plain; charset=utf-8";
			case ".html": return "text/html; charset=utf-8";
			case ".jpg": case ".jpeg": return "image/jpeg";
			case ".png": return "image/png";
			default: return "application/octet-stream";
		}
	}

	static Dictionary<string, List<string>> ParseQuery(string query) {
		var d = new Dictionary<string, List<string>>();
		foreach (var part in query.Split('&')) {
			if (part.Length == 0) continue;
			int e = part.IndexOf('=');
			string k = Unescape(e < 0 ? part : part.Substring(0, e));
			string v = e < 0 ? "" : Unescape(part.Substring(e + 1));
			if (!d.ContainsKey(k)) d[k] = new List<string>();
			d[k].Add(v);
		}
		return d;
	}

	static string Unescape(string s) {
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	static Dictionary<string, List<string>> ParseForm(string ctype, byte[] body) {
		var d = new Dictionary<string, List<string>>();
		if (body.Length == 0) return d;
		string text = Encoding.UTF8.GetString(body);
		int b = ctype.IndexOf("boundary=");
		if (ctype.StartsWith("multipart/form-data") && b >= 0) {
			string boundary = "--" + ctype.Substring(b + 9).Trim('"');
			foreach (var part in text.Split(boundary)) {
				int n = part.IndexOf("name=\"");
				int sep = part.IndexOf("\r\n\r\n");
				if (n < 0 || sep < 0) continue;
				string name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
				string value = part.Substring(sep + 4);
				if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
				if (!d.ContainsKey(name)) d[name] = new List<string>();
				d[name].Add(value);
			}
			return d;
		}
		return ParseQuery(text);
	}

	// Replaces enum names, ${field} and {"$json": X} in an answer (see the header). An array element that names a
	// field sent several times (p=1&p=2) is repeated once per value.
	JsonNode Transform(JsonNode node, Dictionary<string, List<string>> multi, Func<string, string> field) {
		if (node is JsonObject obj) {
			if (obj.Count == 1 && obj.ContainsKey("$json")) {
				var inner = obj["$json"];
				obj.Remove("$json");
				return JsonValue.Create(Transform(inner, multi, field)?.ToJsonString(JsonOptions) ?? "null");
			}
			if (obj.ContainsKey("$ints")) {
				// every value of the field as a number, filled up to "size" with "fill"
				var list = new JsonArray();
				if (multi.TryGetValue(obj["$ints"].GetValue<string>(), out var vals))
					foreach (var v in vals) list.Add(JsonValue.Create(long.TryParse(v, out var n) ? n : 0));
				int size = obj.ContainsKey("size") ? obj["size"].GetValue<int>() : 0;
				while (list.Count < size) list.Add(obj["fill"]?.DeepClone());
				return list;
			}
			var result = new JsonObject();
			foreach (var key in obj.Select(kv => kv.Key).ToList()) {
				var child = obj[key];
				obj.Remove(key);
				if (IsAbsentField(child, field)) continue;
				result[key] = Transform(child, multi, field);
			}
			return result;
		}
		if (node is JsonArray arr) {
			var result = new JsonArray();
			foreach (var child in arr.ToList()) {
				arr.Remove(child);
				if (IsAbsentField(child, field)) continue;
				var names = new HashSet<string>();
				FieldNames(child, names);
				int count = names.Select(n => multi.TryGetValue(n, out var l) ? l.Count : 1).DefaultIfEmpty(1).Max();
				for (int i = 0; i < count; i++) {
					int at = i;
					Func<string, string> f = n => names.Contains(n) && multi.TryGetValue(n, out var l) ? l[Math.Min(at, l.Count - 1)] : field(n);
					result.Add(Transform(child?.DeepClone(), multi, count > 1 ? f : field));
				}
			}
			return result;
		}
		if (node is JsonValue val && val.TryGetValue<string>(out var s)) {
			if (_enums.TryGetValue(s, out var num)) return JsonValue.Create(num);
			if (s.StartsWith("${") && s.EndsWith("}")) {
				string expr = s.Substring(2, s.Length - 3);
				if (expr == "now" || expr.StartsWith("now+") || expr.StartsWith("now-")) {
					long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					return JsonValue.Create(expr.Length > 3 ? now + long.Parse(expr.Substring(3)) : now);
				}
				bool asInt = expr.StartsWith("int:");
				int plus = asInt ? expr.IndexOf('+') : -1;
				string v = field(FieldName(node));
				if (v == null) return node.DeepClone();
				if (asInt) return JsonValue.Create((long.TryParse(v, out var l) ? l : 0) + (plus > 0 ? long.Parse(expr.Substring(plus + 1)) : 0));
				return JsonValue.Create(v);
			}
		}
		return node?.DeepClone();
	}

	static string FieldName(JsonNode node) {
		if (node is JsonObject o && o.ContainsKey("$ints")) return o["$ints"].GetValue<string>();
		if (!(node is JsonValue val) || !val.TryGetValue<string>(out var s)) return null;
		if (!s.StartsWith("${") || !s.EndsWith("}")) return null;
		string expr = s.Substring(2, s.Length - 3);
		if (expr.StartsWith("now")) return null;
		if (!expr.StartsWith("int:")) return expr;
		int plus = expr.IndexOf('+');
		return plus > 0 ? expr.Substring(4, plus - 4) : expr.Substring(4);
	}

	static void FieldNames(JsonNode node, HashSet<string> names) {
		// the innermost array around a field repeats, so nested arrays are not searched
		if (node is JsonObject o) foreach (var kv in o) FieldNames(kv.Value, names);
		else if (FieldName(node) is string n) names.Add(n);
	}

	static bool IsAbsentField(JsonNode node, Func<string, string> field) {
		string name = FieldName(node);
		return name != null && field(name) == null;
	}
}

}
