/*
 * Finds a server name by listening for multicast UDP datagrams and asking the user to confirm each
 * distinct name, with a manual-entry dialog as the fallback. A background task adds the names it
 * parses to a concurrent bag. GetServerName polls that bag and shows a confirmation dialog per new
 * name, pausing its stopwatch while a dialog is open. A pacifier dialog runs on its own task; it
 * is hidden around each prompt and closed on every exit path. An inbound firewall rule for the
 * broadcast port is added through netsh before the listener binds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using SollaRia.ManuallyEnterServerName;
using SollaRia.PacifierDialog;
using SollaRia.UserValidateDetectedServerName;

namespace SollaRia
{
	public class ServerNameBroadcastHelper
	{
		private readonly Logger _logger;
		/// <summary>
		/// Written by the listener task and read by the polling loop at the same time. It stops
		/// growing at 100 distinct names.
		/// </summary>
		private readonly ConcurrentBag<string> _broadcastServerNames = new ConcurrentBag<string>();

		private const string FirewallRuleName = "PelneroApp";
		private const int ServerBroadcastPort = 6600;
		private const string MultiCastGroupIp = "234.5.6.7";

		public ServerNameBroadcastHelper(Logger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// timeout is in seconds, and it counts only time when no confirmation dialog is open; with
		/// 30, the search ends after 30 such seconds.
		/// </summary>
		public string GetServerName(int timeout)
		{
			var timeSpan = TimeSpan.FromSeconds(timeout);
			var timer = new Stopwatch();
			string serverName = null;
			var cancelled = false;
			var exitProgram = false;
			var ignoredServers = new HashSet<string>();
			
			var broadcastTask = new Task(GetBroadcastNames);
			var pacifierTask = new Task(() => PacifierDialogController.Open("Searching for Pelnero servers..."));

			pacifierTask.Start();
			AddFirewallRule();
			broadcastTask.Start();
			timer.Start();

			_logger.LogMessage("Start resolving server broadcasts");
			// The bag is reread on every pass, skipping names already rejected. Yes returns the
			// name and Cancel returns null. Abort, or running out of time, leads to the manual
			// prompt. Any other result leaves the name to be offered again on the next pass. The
			// break statements end only the foreach, so exitProgram is what ends the while.
			while (serverName == null && timer.Elapsed < timeSpan && !exitProgram)
				foreach (var broadcastServerName in _broadcastServerNames.Except(ignoredServers))
				{
					timer.Stop();
					var userInputResult = GetUserValidationForServerName(broadcastServerName, ignoredServers);
					timer.Start();

					if (userInputResult == DialogResult.Yes)
					{
						serverName = broadcastServerName;
						exitProgram = true;
						_logger.LogMessage($"Server name {serverName} selected by user");
						break;
					}

					if (userInputResult == DialogResult.No)
					{
						_logger.LogMessage($"Server name {broadcastServerName} ignored by user");
						continue;
					}

					if (userInputResult == DialogResult.Cancel)
					{
						cancelled = true;
						exitProgram = true;
						break;
					}

					if (userInputResult != DialogResult.Abort) continue;

					exitProgram = true;
					_logger.LogMessage("User selected to enter server name manually");
					break;
				}

			_logger.LogMessage("Finish resolving server broadcasts");
			PacifierDialogController.Hide();

			if (cancelled)
			{
				PacifierDialogController.Close();
				return null;
			}

			// Reached with a null serverName after a timeout or Abort, which falls through to
			// manual entry.
			if (!string.IsNullOrEmpty(serverName))
			{
				PacifierDialogController.Close();
				return serverName;
			}

			serverName = GetServerNameFromPrompt();
			if (serverName != null)
				_logger.LogMessage($"{serverName} was entered via manual prompt");

			PacifierDialogController.Close();
			return serverName;
		}

		private void GetBroadcastNames()
		{
			_logger.LogMessage("Start detecting Pelnero server broadcasts");
			var endpoint = new IPEndPoint(IPAddress.Any, ServerBroadcastPort);
			var server = GetUdpClient(endpoint);

			while (_broadcastServerNames.Count < 100)
			{
				// Receive blocks until a datagram arrives and sets endpoint to the sender's
				// address.
				var data = server.Receive(ref endpoint);
				var returnData = Encoding.UTF8.GetString(data);
				var serverName = GetServerNameFromReceivedData(returnData);
				// Duplicates are skipped, so the limit of 100 counts distinct names only.
				if (_broadcastServerNames.Contains(serverName)) continue;
				_broadcastServerNames.Add(serverName);
				_logger.LogMessage("Server name added to list: " + serverName);
			}
			server.Close();
		}

		private static DialogResult GetUserValidationForServerName(string serverName, HashSet<string> ignoredServerNames)
		{
			if (ignoredServerNames.Contains(serverName))
				return DialogResult.No;
			PacifierDialogController.Hide();
			var result = UserValidateDetectedServerNameController.Execute(serverName);
			PacifierDialogController.Show();
			// Any answer other than No is returned unchanged. No also records the name, so the
			// loop does not offer it again.
			if (result != DialogResult.No) return result;

			ignoredServerNames.Add(serverName);
			return DialogResult.No;
		}

		private static UdpClient GetUdpClient(IPEndPoint localEndpoint)
		{
			var serverSocket = new UdpClient { ExclusiveAddressUse = false };
			// ReuseAddress must be set before Bind so that other sockets can share the same port.
			serverSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			serverSocket.Client.Bind(localEndpoint);
			serverSocket.JoinMulticastGroup(IPAddress.Parse(MultiCastGroupIp));

			return serverSocket;
		}

		/// <summary>
		/// Takes the fourth '|' field: "a|b|c|SRV01" gives "SRV01". Fewer than four fields throws
		/// IndexOutOfRangeException inside GetBroadcastNames, which has no catch, so listening
		/// stops.
		/// </summary>
		private static string GetServerNameFromReceivedData(string broadcastData) => broadcastData.Split('|')[3];

		private static string GetServerNameFromPrompt() => ManuallyEnterServerNameController.Execute();

		private void AddFirewallRule()
		{
			var netShPath = Path.Combine(Environment.SystemDirectory, "netsh.exe");
			// cmd /C runs netsh once and then exits. The rule allows inbound UDP on the broadcast
			// port.
			var arg = $"/C {netShPath} advfirewall firewall add rule name={FirewallRuleName} dir=in protocol=udp localport={ServerBroadcastPort} action=allow";
			NetShHelper(arg);
		}

		private void NetShHelper(string argument)
		{
			try
			{
				using var process = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						UseShellExecute = true,
						RedirectStandardError = false,
						RedirectStandardInput = false,
						RedirectStandardOutput = false,
						CreateNoWindow = true,
						ErrorDialog = false,
						WindowStyle = ProcessWindowStyle.Hidden,
						FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe"),
						Arguments = argument
					}
				};
				// The runas verb works only with UseShellExecute set to true and asks for
				// elevation. Declining the prompt throws, and the catch below logs it.
				if (Environment.OSVersion.Version.Major >= 6) process.StartInfo.Verb = "runas";
				process.Start();
				// If netsh is still running after 30 seconds, reading ExitCode throws, and the
				// catch below logs it.
				process.WaitForExit(30000);
				_logger.LogMessage($"Firewall command [{argument}] had result: [{process.ExitCode}]");
			}
			catch (Exception ex)
			{
				_logger.LogMessage("Netsh threw an exception: " + ex.Message);
			}
		}
	}
}
