// Small replacement for the RFNEet networking library: only the members the game's scripts call.
// Messages are JSON lines over TCP; Relay stands in for its game server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RFNEet {
	public class RemoteData {
		public string tag, pid, oid;
		internal JObject json;
		public T to<T>() {
			return json.ToObject<T>();
		}
	}

	public class SyncObject : MonoBehaviour {
		public string pid, oid;
		public RemoteApier api;
		internal bool removed;

		public void setup(RemoteData d) {
			d.pid = pid;
			d.oid = oid;
		}
		public void post(RemoteData d) {
			if (api == null) return;
			setup(d);
			api.send("u", d);
		}
		// Posts the removal once, and not for a removal that came from another client.
		public void postRemoveSelf(RemoteData d) {
			if (api == null || removed) return;
			removed = true;
			d = d ?? new RemoteData();
			setup(d);
			api.send("r", d);
		}
		void OnDestroy() {
			postRemoveSelf(null);
		}
		internal virtual void onRemoteUpdate(RemoteData d) {}
		internal virtual void onRemoved(RemoteData d) {}
	}
	public abstract class CommRemoteObject : SyncObject {
		public string creator;
		public abstract RemoteData genInitDto();
	}

	public class QueryUtils {
		internal Dictionary<string, SyncObject> objects = new Dictionary<string, SyncObject>();
		public SyncObject findObject(string pid, string oid) {
			SyncObject o;
			objects.TryGetValue(pid + "/" + oid, out o);
			return o;
		}
	}

	public class RemoteApier {
		public string meId;
		internal bool first;
		internal ConcurrentQueue<JObject> inbox = new ConcurrentQueue<JObject>();
		StreamWriter writer;

		internal RemoteApier(string host, int port) {
			TcpClient client = new TcpClient(host, port) { NoDelay = true };
			StreamReader reader = new StreamReader(client.GetStream());
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			JObject hello = JObject.Parse(reader.ReadLine());
			meId = (string)hello["id"];
			first = (bool)hello["first"];
			new Thread(() => {
				try {
					string line;
					while ((line = reader.ReadLine()) != null) inbox.Enqueue(JObject.Parse(line));
				} catch (IOException) {}
			}) { IsBackground = true }.Start();
		}
		internal void send(string op, RemoteData d) {
			JObject j = JObject.FromObject(d);
			j["op"] = op;
			writer.WriteLine(j.ToString(Formatting.None));
		}
	}

	public class SyncCenter : MonoBehaviour {
		public RemoteApier api;
		public QueryUtils queryUitls = new QueryUtils();
		// Builds the local copy of an object that another client created, from its init message.
		public Func<RemoteData, CommRemoteObject> onNewObject;
		int count;

		// Returns whether the server says this client is the first in the room.
		public bool connect(string host, int port) {
			api = new RemoteApier(host, port);
			return api.first;
		}
		public void inject(CommRemoteObject o) {
			add(o, api.meId, (count++).ToString());
			api.send("i", o.genInitDto());
		}
		void add(CommRemoteObject o, string pid, string oid) {
			o.pid = o.creator = pid;
			o.oid = oid;
			o.api = api;
			queryUitls.objects[pid + "/" + oid] = o;
		}
		void Update() {
			JObject j;
			while (api != null && api.inbox.TryDequeue(out j)) {
				RemoteData d = j.ToObject<RemoteData>();
				d.json = j;
				string op = (string)j["op"];
				SyncObject o = queryUitls.findObject(d.pid, d.oid);
				if (op == "i") {
					CommRemoteObject n = onNewObject(d);
					if (n != null) add(n, d.pid, d.oid);
					continue;
				}
				if (o == null) continue;
				if (op == "r") {
					o.removed = true;
					o.onRemoved(d);
				} else {
					o.onRemoteUpdate(d);
				}
			}
		}
	}

	// Stand-in for the game server: gives each client its id and whether it is the first in the room,
	// forwards each message to the other clients, and keeps the init messages of live objects for
	// clients that join later.
	public class Relay {
		public int port;
		List<StreamWriter> clients = new List<StreamWriter>();
		Dictionary<string, string> inits = new Dictionary<string, string>();
		int ids;

		public Relay(string host, int port) {
			TcpListener listener = new TcpListener(IPAddress.Parse(host), port);
			listener.Start();
			this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(() => {
				while (true) {
					TcpClient c = listener.AcceptTcpClient();
					c.NoDelay = true;
					new Thread(() => serve(c)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}
		void serve(TcpClient c) {
			StreamReader reader = new StreamReader(c.GetStream());
			StreamWriter writer = new StreamWriter(c.GetStream()) { AutoFlush = true };
			lock (clients) {
				writer.WriteLine(new JObject { { "op", "hello" }, { "id", (++ids).ToString() }, { "first", clients.Count == 0 } }.ToString(Formatting.None));
				foreach (string line in inits.Values) writer.WriteLine(line);
				clients.Add(writer);
			}
			try {
				string line;
				while ((line = reader.ReadLine()) != null) {
					JObject j = JObject.Parse(line);
					string key = j["pid"] + "/" + j["oid"];
					lock (clients) {
						if ((string)j["op"] == "i") inits[key] = line;
						if ((string)j["op"] == "r") inits.Remove(key);
						foreach (StreamWriter w in clients) {
							try { if (w != writer) w.WriteLine(line); } catch (IOException) {}
						}
					}
				}
			} catch (IOException) {}
			lock (clients) clients.Remove(writer);
		}
	}
}
