/*
 * Runs the built example as a second process in client mode against this process's host, writing
 * to its standard input and queuing its output lines. WaitFor takes queued lines until one matches
 * and drops the rest. Meanwhile the host keeps running frames, and a wait longer than 20 seconds
 * fails the test.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Example;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Job 5 across two real peers: this process hosts, and the example joins it as a client in a
/// process of its own.
/// </summary>
public class NetworkTests
{
	public NetworkTests()
	{
		World.Reset();
	}

	private sealed class Client : IDisposable
	{
		private readonly Process process;

		private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

		public Client(int port)
		{
			// The example's own assembly path, quoted in case it contains spaces.
			string arguments = "\"" + typeof(Program).Assembly.Location + "\" --client --port " + port;
			process = Process.Start(new ProcessStartInfo("dotnet", arguments) { RedirectStandardInput = true, RedirectStandardOutput = true });
			process.OutputDataReceived += (object sender, DataReceivedEventArgs e) => lines.Enqueue(e.Data);
			process.BeginOutputReadLine();
		}

		public void Type(string text) => process.StandardInput.WriteLine(text);

		public void End() => process.StandardInput.Close();

		public void WaitFor(string line) => Until(() => lines.TryDequeue(out string next) && next == line, line);

		// The host runs its frames meanwhile.
		public static void Until(Func<bool> done, string what)
		{
			for (Stopwatch clock = Stopwatch.StartNew(); !done(); Program.Frame())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 20, "Timed out waiting for: " + what);
			}
		}

		public void Dispose() => process.Kill();
	}

	[Fact]
	public void TheHostRulesOnAClientsSizeAndSharesIt()
	{
		Program.Type("/size 0.5");
		using Client client = new Client(World.Network.Port);
		// Alex is the host's slot 0 and Al is the client's slot 1; this line shows the client has
		// learned of the host's earlier change.
		client.WaitFor("Alex is 0.5x");
		client.Type("/size 9");
		// The host clamps 9 to 1.5 before sharing it.
		client.WaitFor("Al is 1.5x");
		Assert.Equal(1.5f, World.Size(1));
		client.Type("/size Alex 1");
		client.WaitFor("Only the host can change other players' size.");
		StartOfRound.Instance.inShipPhase = false;
		client.Type("/size 1");
		client.WaitFor("You can only change size while in orbit.");
		World.Set("Host", "AllowPlayers", false);
		client.Type("/size 1");
		client.WaitFor("The host doesn't allow players to change their size.");
		client.End();
		// Closing input lets the client run out its last frames and exit, and the host's
		// disconnect callback then puts slot 1 back at 1x.
		Client.Until(() => World.Size(1) == 1f, "the slot back at 1x");
	}

	[Fact]
	public void AClientOfAHostWithoutThePlugInIsToldSo()
	{
		NetworkManager bare = new GameObject().AddComponent<NetworkManager>();
		bare.Port = 0;
		bare.StartHost();
		using Client client = new Client(bare.Port);
		client.Type("/size 0.5");
		client.WaitFor("The host doesn't have UFO Size installed.");
		UnityEngine.Object.Destroy(bare.gameObject);
	}
}
