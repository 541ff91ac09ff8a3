// Stand-in for the game's online servers, the suite site and the document queue, so the game runs
// and is tested on this machine. It listens on 127.0.0.1 only and keeps everything in a data folder:
//   users.jsonl   one user a line: {"id":N,"email":..,"hpass":<MD5 hex>[,"device":..][,"trackData":..]}
//   builds.jsonl  one build a line: {"hash","version","message","timestamp"}; the last line is the newest
//   docs/<type>.json  stored documents: {"<id>":{"_timestamp":<ms since 1970>,"_source":{..}}}
//   screenshots/  uploaded screenshots
// Suite site: any path ending in /controllers/builds.php, login.php, users.php or screenshot.php.
// Document queue: any other path, /{index}/..., with _bulk, _mget, _search, _update and get by id.
// In-process (tests): StandInServer.Start(port, dataDir) ... Stop(); AddUser(dataDir, email, password).
// Usage: Server [--port N] [--data DIR] [--build-hash H]
//        Server [--data DIR] --add-user EMAIL PASSWORD
//        Server [--data DIR] --add-build HASH VERSION MESSAGE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class StandInServer
{
	static string dataDir = "server-data";
	static string buildHash;
	// Text is written as it came (no \u escapes for quotes, <, > or non-ASCII letters).
	static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly Dictionary<string, Dictionary<string, Doc>> docs = new Dictionary<string, Dictionary<string, Doc>>();

	class Doc { public long ts; public JsonObject source; }

	static HttpListener listener;
	static System.Threading.Thread loop;

	static int Main(string[] args)
	{
		int port = 8765;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[++i]); break;
				case "--data": dataDir = args[++i]; break;
				case "--build-hash": buildHash = args[++i]; break;
				case "--add-user":
					Console.WriteLine("user " + AddUser(dataDir, args[i + 1], args[i + 2]) + " added");
					return 0;
				case "--add-build":
					AddBuild(dataDir, args[i + 1], args[i + 2], args[i + 3]);
					Console.WriteLine("build added");
					return 0;
				default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
			}
		}
		Start(port, dataDir, buildHash);
		Console.WriteLine("listening on http://127.0.0.1:" + port + "/, data in " + Path.GetFullPath(dataDir));
		loop.Join();
		return 0;
	}

	public static long AddUser(string data, string email, string password)
	{
		Directory.CreateDirectory(data);
		dataDir = data;
		List<JsonObject> users = ReadLines("users.jsonl");
		long id = users.Select(u => (long)u["id"]).DefaultIfEmpty(0).Max() + 1;
		Append("users.jsonl", new JsonObject { ["id"] = id, ["email"] = email, ["hpass"] = MD5Hex(password) });
		return id;
	}

	public static void AddBuild(string data, string hash, string version, string message)
	{
		Directory.CreateDirectory(data);
		dataDir = data;
		Append("builds.jsonl", new JsonObject { ["hash"] = hash, ["version"] = version, ["message"] = message, ["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
	}

	// Serves on 127.0.0.1:port from a background thread until Stop (tests run it in-process this way).
	public static void Start(int port, string data, string newestBuildHash = null)
	{
		dataDir = data;
		buildHash = newestBuildHash;
		docs.Clear();
		Directory.CreateDirectory(Path.Combine(dataDir, "docs"));
		foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "docs"), "*.json"))
		{
			var table = new Dictionary<string, Doc>();
			foreach (var kv in JsonNode.Parse(File.ReadAllText(file)).AsObject())
				table[kv.Key] = new Doc { ts = (long)kv.Value["_timestamp"], source = kv.Value["_source"].AsObject() };
			docs[Path.GetFileNameWithoutExtension(file)] = table;
		}

		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		HttpListener serving = listener;
		loop = new System.Threading.Thread(() => Serve(serving)) { IsBackground = true };
		loop.Start();
	}

	public static void Stop()
	{
		listener?.Close();
		loop?.Join(5000); // a request cut off mid-read must not hold the caller
		listener = null;
	}

	static void Serve(HttpListener listener)
	{
		while (true)
		{
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); }
			catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
			int status = 200;
			string reply;
			try
			{
				byte[] body;
				using (MemoryStream ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
				string path = ctx.Request.Url.AbsolutePath;
				int c = path.IndexOf("/controllers/");
				reply = c >= 0 ? Suite(path.Substring(c + 13), ctx.Request, body, ref status)
					: Queue(path.Trim('/').Split('/'), ctx.Request.HttpMethod, Encoding.UTF8.GetString(body), ref status);
			}
			catch (Exception e)
			{
				status = 500;
				reply = new JsonObject { ["error"] = e.GetType().Name + ": " + e.Message }.ToJsonString(Opts);
			}
			Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + status);
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			try
			{
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = reply.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception) { } // the listener closed or the client went away
		}
	}

	// ---- Suite site ----

	static string Suite(string page, HttpListenerRequest req, byte[] body, ref int status)
	{
		var files = new Dictionary<string, byte[]>();
		Dictionary<string, string> form = ReadForm(req, body, files);
		string Field(string name) { string v; return form.TryGetValue(name, out v) ? v : (req.QueryString[name] ?? ""); }
		switch (page)
		{
			case "builds.php":
				if (Field("action") != "check_version")
					return Error("unknown action");
				JsonObject newest = ReadLines("builds.jsonl").LastOrDefault();
				if (buildHash != null)
					newest = new JsonObject { ["hash"] = buildHash, ["version"] = buildHash.Substring(0, Math.Min(7, buildHash.Length)), ["message"] = "", ["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
				if (newest == null || (string)newest["hash"] == Field("hash"))
					return new JsonObject { ["current"] = true }.ToJsonString(Opts);
				newest["current"] = false;
				return newest.ToJsonString(Opts);
			case "login.php":
				List<JsonObject> users = ReadLines("users.jsonl");
				string email = Field("email"), hpass = Field("hpass"), device = Field("device");
				JsonObject user;
				if (email == "")
				{
					// No e-mail: the device's own anonymous user, made on its first visit.
					if (device == "")
						return Error("no e-mail and no device");
					user = users.FirstOrDefault(u => (string)u["email"] == "" && (string)u["device"] == device);
					if (user == null)
					{
						user = new JsonObject { ["id"] = users.Select(u => (long)u["id"]).DefaultIfEmpty(0).Max() + 1, ["email"] = "", ["hpass"] = "", ["device"] = device };
						Append("users.jsonl", user);
					}
				}
				else
				{
					user = users.FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
					if (user == null || hpass == "" || !string.Equals((string)user["hpass"], hpass, StringComparison.OrdinalIgnoreCase))
						return Error("wrong e-mail or password");
				}
				JsonObject ok = new JsonObject { ["id"] = (long)user["id"] };
				if (user["trackData"] != null)
					ok["trackData"] = user["trackData"].DeepClone();
				return ok.ToJsonString(Opts);
			case "users.php":
				if (Field("action") != "goto_download")
					return Error("unknown action");
				return "<html><body><h1>Download</h1><p>Build " + WebUtility.HtmlEncode(Field("id")) + " for "
					+ WebUtility.HtmlEncode(Field("platform")) + ": builds are copied by hand on this machine.</p></body></html>";
			case "screenshot.php":
				if (files.Count == 0)
					return "no file in the upload";
				string dir = Path.Combine(dataDir, "screenshots");
				Directory.CreateDirectory(dir);
				foreach (var f in files)
					File.WriteAllBytes(Path.Combine(dir, SafeName(f.Key) + ".png"), f.Value);
				return "";
		}
		status = 404;
		return Error("no page " + page);
	}

	// Form fields from an urlencoded or multipart body; multipart parts with a file name go to files.
	static Dictionary<string, string> ReadForm(HttpListenerRequest req, byte[] body, Dictionary<string, byte[]> files)
	{
		var form = new Dictionary<string, string>();
		string type = req.ContentType ?? "";
		int b = type.IndexOf("boundary=");
		if (b < 0)
		{
			foreach (string pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}
		// Latin-1 keeps one char per byte, so string positions are byte positions.
		string text = Encoding.Latin1.GetString(body), sep = "--" + type.Substring(b + 9).Trim('"');
		foreach (string part in text.Split(sep).Skip(1))
		{
			int head = part.IndexOf("\r\n\r\n");
			if (head < 0)
				continue;
			string headers = part.Substring(0, head), content = part.Substring(head + 4);
			if (content.EndsWith("\r\n"))
				content = content.Substring(0, content.Length - 2);
			string name = HeaderValue(headers, "name"), fileName = HeaderValue(headers, "filename");
			if (name == null)
				continue;
			if (fileName != null)
				files[name] = Encoding.Latin1.GetBytes(content);
			else
				form[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(content));
		}
		return form;
	}

	static string HeaderValue(string headers, string key)
	{
		int i = headers.IndexOf("; " + key + "=\"");
		if (i < 0)
			return null;
		i += key.Length + 4;
		return headers.Substring(i, headers.IndexOf('"', i) - i);
	}

	// ---- Document queue ----

	static string Queue(string[] seg, string method, string body, ref int status)
	{
		string index = seg[0];
		string last = seg[seg.Length - 1];
		if (seg.Length >= 2 && last == "_bulk" && method == "POST")
			return Bulk(index, seg.Length == 3 ? seg[1] : null, body);
		if (seg.Length == 3 && last == "_mget")
		{
			var found = new JsonArray();
			foreach (JsonNode d in JsonNode.Parse(body)["docs"].AsArray())
				found.Add(GetDoc(index, (string)d["_type"] ?? seg[1], (string)d["_id"]));
			return new JsonObject { ["docs"] = found }.ToJsonString(Opts);
		}
		if (seg.Length == 3 && last == "_search")
			return Search(index, seg[1], string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject(), ref status);
		if (seg.Length == 4 && last == "_update" && method == "POST")
		{
			JsonObject doc = JsonNode.Parse(body)["doc"]?.AsObject();
			if (doc == null)
				{ status = 400; return Error("no doc to merge"); }
			Doc stored;
			if (Table(seg[1]).TryGetValue(seg[2], out stored))
				Merge(stored.source, doc);
			else
				Table(seg[1])[seg[2]] = new Doc { ts = Now(), source = (JsonObject)doc.DeepClone() };
			Save(seg[1]);
			return new JsonObject { ["_index"] = index, ["_type"] = seg[1], ["_id"] = seg[2] }.ToJsonString(Opts);
		}
		if (seg.Length == 3 && method == "GET")
		{
			JsonObject doc = GetDoc(index, seg[1], seg[2]);
			if (!(bool)doc["found"])
				status = 404;
			return doc.ToJsonString(Opts);
		}
		status = 400;
		return Error("no handler for " + method + " /" + string.Join("/", seg));
	}

	static JsonObject GetDoc(string index, string type, string id)
	{
		JsonObject reply = new JsonObject { ["_index"] = index, ["_type"] = type, ["_id"] = id };
		Doc d;
		reply["found"] = id != null && Table(type).TryGetValue(id, out d);
		if ((bool)reply["found"])
			reply["_source"] = Table(type)[id].source.DeepClone();
		return reply;
	}

	static string Bulk(string index, string defaultType, string body)
	{
		var items = new JsonArray();
		var changed = new HashSet<string>();
		bool errors = false;
		string[] lines = body.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray();
		for (int i = 0; i < lines.Length; i++)
		{
			JsonObject action = JsonNode.Parse(lines[i]).AsObject();
			string kind = action.First().Key;
			JsonNode meta = action[kind];
			string type = (string)meta["_type"] ?? defaultType, id = (string)meta["_id"];
			JsonObject doc = i + 1 < lines.Length ? JsonNode.Parse(lines[++i]).AsObject() : null;
			JsonObject item = new JsonObject { ["_index"] = index, ["_type"] = type, ["_id"] = id };
			Doc stored = null;
			if (type == null || doc == null)
				item["error"] = "no type or no document";
			else if (kind == "create")
			{
				if (id == null)
					id = NewId();
				item["_id"] = id;
				item["status"] = Table(type).ContainsKey(id) ? 200 : 201;
				if (!Table(type).ContainsKey(id))
				{
					Table(type)[id] = new Doc { ts = Now(), source = doc };
					changed.Add(type);
				}
			}
			else if (kind == "update" && id != null && Table(type).TryGetValue(id, out stored) && doc["doc"] is JsonObject part)
			{
				Merge(stored.source, part);
				item["status"] = 200;
				changed.Add(type);
			}
			else
				item["error"] = kind == "update" ? "document missing or no doc to merge" : "unsupported action " + kind;
			errors |= item["error"] != null;
			items.Add(new JsonObject { [kind] = item });
		}
		foreach (string type in changed)
			Save(type);
		return new JsonObject { ["errors"] = errors, ["items"] = items }.ToJsonString(Opts);
	}

	// The query shape the game builds: {"bool":{"must":[{"query_string":{"default_field":F,"query":V}},..]}},
	// each condition met when field F's value reads V; no query matches all. Sort: {F:"asc"|"desc"} or
	// {F:{"order":..}} (or a list of those), F may be _timestamp. size/from are honoured when given.
	static string Search(string index, string type, JsonObject body, ref int status)
	{
		var conditions = new List<(string field, string value)>();
		JsonNode query = body["query"];
		if (query != null)
		{
			JsonArray must = query["bool"]?["must"] as JsonArray;
			if (must == null || query.AsObject().Count != 1)
				{ status = 400; return Error("unsupported query " + query.ToJsonString(Opts)); }
			foreach (JsonNode cond in must)
			{
				JsonNode qs = cond?["query_string"];
				if (qs == null || qs["default_field"] == null || qs["query"] == null)
					{ status = 400; return Error("unsupported condition " + cond?.ToJsonString(Opts)); }
				conditions.Add(((string)qs["default_field"], Text(qs["query"])));
			}
		}
		IEnumerable<KeyValuePair<string, Doc>> hits = Table(type).Where(kv => conditions.All(c => Text(kv.Value.source[c.field]) == c.value));

		var sorts = new List<(string field, bool desc)>();
		foreach (JsonNode s in body["sort"] is JsonArray list ? list.ToArray() : new[] { body["sort"] })
		{
			if (s is JsonObject so)
				foreach (var kv in so)
					sorts.Add((kv.Key, ((kv.Value is JsonObject o ? Text(o["order"]) : Text(kv.Value)) ?? "asc") == "desc"));
			else if (s != null)
				sorts.Add((Text(s), false));
		}
		IOrderedEnumerable<KeyValuePair<string, Doc>> ordered = hits.OrderBy(kv => 0);
		foreach (var s in sorts)
		{
			Func<KeyValuePair<string, Doc>, JsonNode> key = kv => s.field == "_timestamp" ? JsonValue.Create((double)kv.Value.ts) : kv.Value.source[s.field];
			ordered = s.desc ? ordered.ThenByDescending(key, SortOrder.Instance) : ordered.ThenBy(key, SortOrder.Instance);
		}
		var found = ordered.ToList();
		int from = body["from"] != null ? (int)body["from"] : 0, size = body["size"] != null ? (int)body["size"] : found.Count;
		var array = new JsonArray();
		foreach (var kv in found.Skip(from).Take(size))
			array.Add(new JsonObject { ["_index"] = index, ["_type"] = type, ["_id"] = kv.Key, ["_score"] = 1,
				["_source"] = kv.Value.source.DeepClone(), ["fields"] = new JsonObject { ["_timestamp"] = kv.Value.ts } });
		return new JsonObject { ["hits"] = new JsonObject { ["total"] = found.Count, ["hits"] = array } }.ToJsonString(Opts);
	}

	// Numbers before text, missing values last.
	class SortOrder : IComparer<JsonNode>
	{
		public static readonly SortOrder Instance = new SortOrder();
		public int Compare(JsonNode a, JsonNode b)
		{
			if (a == null || b == null)
				return (a == null ? 1 : 0) - (b == null ? 1 : 0);
			double x = 0, y = 0;
			bool nx = a is JsonValue va && va.TryGetValue(out x), ny = b is JsonValue vb && vb.TryGetValue(out y);
			if (nx && ny)
				return x.CompareTo(y);
			if (nx != ny)
				return nx ? -1 : 1;
			return string.CompareOrdinal(Text(a), Text(b));
		}
	}

	// ---- Store ----

	static Dictionary<string, Doc> Table(string type)
	{
		Dictionary<string, Doc> t;
		if (!docs.TryGetValue(SafeName(type), out t))
			docs[SafeName(type)] = t = new Dictionary<string, Doc>();
		return t;
	}

	static void Save(string type)
	{
		JsonObject all = new JsonObject();
		foreach (var kv in Table(type))
			all[kv.Key] = new JsonObject { ["_timestamp"] = kv.Value.ts, ["_source"] = kv.Value.source.DeepClone() };
		string file = Path.Combine(dataDir, "docs", SafeName(type) + ".json");
		File.WriteAllText(file + ".tmp", all.ToJsonString(Opts));
		File.Move(file + ".tmp", file, true);
	}

	// Merges objects field by field, as a partial update does.
	static void Merge(JsonObject into, JsonObject part)
	{
		foreach (var kv in part.ToList())
		{
			if (into[kv.Key] is JsonObject a && kv.Value is JsonObject b)
				Merge(a, b);
			else
				into[kv.Key] = kv.Value?.DeepClone();
		}
	}

	static List<JsonObject> ReadLines(string name)
	{
		string file = Path.Combine(dataDir, name);
		if (!File.Exists(file))
			return new List<JsonObject>();
		return File.ReadAllLines(file).Where(l => l.Trim() != "").Select(l => JsonNode.Parse(l).AsObject()).ToList();
	}

	static void Append(string name, JsonObject line) { File.AppendAllText(Path.Combine(dataDir, name), line.ToJsonString(Opts) + "\n"); }

	static string Text(JsonNode n) { return n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString(Opts); }
	// Suite pages answer errors with 200 (the game reads a status of 400 and above as no connection).
	static string Error(string message) { return new JsonObject { ["error"] = message }.ToJsonString(Opts); }
	static string SafeName(string s) { return new string(s.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray()); }
	static string NewId() { return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
	static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
	static string MD5Hex(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }
}
