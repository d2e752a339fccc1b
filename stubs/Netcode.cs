// Stands in for Unity's Netcode: a host and its clients, in processes of their own, exchange named
// messages over TCP on 127.0.0.1, handled in the frame's Update. A client gets the lowest client id
// that is free, which the example uses as its player slot.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Unity.Collections
{
	public enum Allocator
	{
		Temp
	}
}

namespace Unity.Netcode
{
	public class NetworkManager : MonoBehaviour
	{
		public const ulong ServerClientId = 0;

		public int Port = 7777;

		public readonly List<ulong> ConnectedClientsIds = new List<ulong>();

		private readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();

		private readonly Dictionary<ulong, BinaryWriter> peers = new Dictionary<ulong, BinaryWriter>();

		private TcpListener listener;

		public static NetworkManager Singleton { get; private set; }

		public bool IsServer { get; private set; }

		public ulong LocalClientId { get; private set; }

		public CustomMessagingManager CustomMessagingManager { get; private set; }

		public event Action<ulong> OnClientConnectedCallback;

		public event Action<ulong> OnClientDisconnectCallback;

		// The first one made stays the singleton, so a second, bare host can run beside it.
		private void Awake()
		{
			Singleton = Singleton ?? this;
		}

		public bool StartHost()
		{
			IsServer = true;
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			ConnectedClientsIds.Add(ServerClientId);
			return Start();
		}

		public bool StartClient()
		{
			TcpClient client = new TcpClient();
			client.Connect(IPAddress.Loopback, Port);
			LocalClientId = new BinaryReader(client.GetStream()).ReadUInt64();
			Listen(ServerClientId, client);
			return Start();
		}

		private bool Start()
		{
			CustomMessagingManager = new CustomMessagingManager(this);
			inbox.Enqueue(() => OnClientConnectedCallback?.Invoke(LocalClientId));
			return true;
		}

		private void Update()
		{
			while (listener != null && listener.Pending())
			{
				ulong id = 1;
				while (ConnectedClientsIds.Contains(id))
				{
					id++;
				}
				ConnectedClientsIds.Add(id);
				Listen(id, listener.AcceptTcpClient());
				peers[id].Write(id);
				OnClientConnectedCallback?.Invoke(id);
			}
			while (inbox.TryDequeue(out Action action))
			{
				action();
			}
		}

		// Reads the peer's messages on a thread of their own, handing them to the main thread.
		private void Listen(ulong peer, TcpClient client)
		{
			client.NoDelay = true;
			peers[peer] = new BinaryWriter(client.GetStream());
			BinaryReader reader = new BinaryReader(client.GetStream());
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						string name = reader.ReadString();
						byte[] payload = reader.ReadBytes(reader.ReadInt32());
						inbox.Enqueue(() => CustomMessagingManager.Receive(peer, name, payload));
					}
				}
				catch (IOException)
				{
				}
				inbox.Enqueue(() =>
				{
					peers.Remove(peer);
					ConnectedClientsIds.Remove(peer);
					OnClientDisconnectCallback?.Invoke(peer);
				});
			}) { IsBackground = true }.Start();
		}

		internal void Send(ulong clientId, string name, byte[] payload)
		{
			BinaryWriter writer = peers[clientId];
			try
			{
				writer.Write(name);
				writer.Write(payload.Length);
				writer.Write(payload);
			}
			catch (IOException)
			{
				// As in Netcode, a peer that has gone is told by its disconnect, not by a failed send.
			}
		}
	}

	public class CustomMessagingManager
	{
		public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

		private readonly NetworkManager networkManager;

		private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

		internal CustomMessagingManager(NetworkManager networkManager)
		{
			this.networkManager = networkManager;
		}

		public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
		{
			handlers[name] = callback;
		}

		// As in Netcode, a host's message to itself is handled at once.
		public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream)
		{
			if (clientId == networkManager.LocalClientId)
			{
				Receive(clientId, messageName, messageStream.Buffer.ToArray());
				return;
			}
			networkManager.Send(clientId, messageName, messageStream.Buffer.ToArray());
		}

		internal void Receive(ulong sender, string name, byte[] payload)
		{
			if (handlers.TryGetValue(name, out HandleNamedMessageDelegate handler))
			{
				handler(sender, new FastBufferReader(payload));
			}
		}
	}

	public class FastBufferWriter : IDisposable
	{
		internal readonly MemoryStream Buffer = new MemoryStream();

		private readonly BinaryWriter writer;

		/// <summary>
		/// The size and allocator are ignored and the buffer grows as needed, unlike Netcode, where
		/// a write past the given size throws.
		/// </summary>
		public FastBufferWriter(int size, Unity.Collections.Allocator allocator)
		{
			writer = new BinaryWriter(Buffer);
		}

		public void WriteValueSafe(int value) => writer.Write(value);

		public void WriteValueSafe(float value) => writer.Write(value);

		public void WriteValueSafe(bool value) => writer.Write(value);

		/// <summary>
		/// The oneByteChars flag is ignored here, unlike Netcode, where it writes each character as
		/// a single byte.
		/// </summary>
		public void WriteValueSafe(string s, bool oneByteChars = false) => writer.Write(s);

		/// <summary>
		/// Frees nothing, unlike Netcode, whose writer holds native memory that Dispose releases.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class FastBufferReader
	{
		private readonly BinaryReader reader;

		internal FastBufferReader(byte[] data)
		{
			reader = new BinaryReader(new MemoryStream(data));
		}

		/// <summary>
		/// Reading past the payload's end throws EndOfStreamException here, where Netcode throws
		/// OverflowException.
		/// </summary>
		public void ReadValueSafe(out int value) => value = reader.ReadInt32();

		public void ReadValueSafe(out float value) => value = reader.ReadSingle();

		public void ReadValueSafe(out bool value) => value = reader.ReadBoolean();

		public void ReadValueSafe(out string s, bool oneByteChars = false) => s = reader.ReadString();
	}
}
