/*
 * Finds a server share the user can read and write, trying DTXCommon and then Common. Access is
 * tested by opening PelneroSQL\DtxData.inf for read/write. When that fails, ShareCanBeAccessed
 * pings the host, checks whether the share lists folders, and probes it through mpr.dll. It then
 * repeatedly asks the user whether to reconnect with other credentials. Before each credentials
 * prompt, existing connections to the same host are cancelled, both mapped drives and the share
 * itself. The empty string returned by GetValidSharePath means that no share worked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Linq;

namespace SollaRia
{
	public class NetworkShareAccessHelper
	{
		private readonly Logger _logger;

		/// <summary>
		/// This call serves both as a silent probe and as the credentials prompt; the two uses
		/// differ only in dwFlags. All optional string arguments are passed as null.
		/// </summary>
		[DllImport("mpr.dll")]
		private static extern int WNetUseConnection
		(
			nint windowOwner,
			NetResource lpNetResource,
			string lpPassword,
			string lpUserId,
			int dwFlags,
			string lpAccessName,
			string lpBufferSize,
			string lpResult
		);

		[DllImport("mpr.dll")]
		private static extern int WNetCancelConnection2
		(
			string lpName,
			int dwFlags,
			bool fForce
		);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int WNetGetConnection(
			[MarshalAs(UnmanagedType.LPTStr)] string localName,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
			ref int length);

		/// <summary>
		/// Sequential layout keeps these fields in the order the native call reads them, so they
		/// must not be reordered.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class NetResource 
		{
			public int dwScope = 0;
			public int dwType = 0;
			public int dwDisplayType = 0;
			public int dwUsage = 0;
			public string lpLocalName = null;
			public string lpRemoteName = null;
			public string lpComment = null;
			public string lpProvider = null;
		}

		public NetworkShareAccessHelper(Logger logger)
		{
			_logger = logger;
		}

		public string GetValidSharePath(string serverName)
		{
			var fullSharePath = BuildSharePath(serverName, "DTXCommon");
			if (ShareCanBeAccessed(fullSharePath)) return fullSharePath;

			var alternateShare = BuildSharePath(serverName, "Common");
			return !ShareCanBeAccessed(alternateShare) ? string.Empty : alternateShare;
		}

		private void CloseOpenShare(string share)
		{
			_logger.LogMessage($"Start disconnect share: {share}");
			var result = WNetCancelConnection2(share, 0, true);
			_logger.LogMessage($"Finish disconnect share: {share} Result: {result}");
		}

		/// <summary>
		/// Example: for "Z:\Apps" with Z: mapped to \\srv\share, this returns \\srv\share\Apps. A
		/// drive name such as "Z:\" gives just \\srv\share. Paths that are not drive-letter paths,
		/// and drives that fail the lookup, are returned unchanged.
		/// </summary>
		private static string GetMappedDriveNetworkPath(string drive)
		{
			var networkPath = new StringBuilder(512);
			var length = networkPath.Capacity;

			// if just a drive name, we want the root
			if (drive.Length <= 2) return drive;

			// verify it's a drive followed by colon, else the path is good
			var driveLetter = drive[0];
			if (drive[1] != ':') return drive;
			if (driveLetter < 'a' || driveLetter > 'z')
				if (driveLetter < 'A' || driveLetter > 'Z')
					return drive;

			// The buffer length is passed in characters and is updated by the call.
			if (WNetGetConnection(drive.Substring(0, 2), networkPath, ref length) != 0) return drive;

			var relativePath = Path.GetFullPath(drive).Substring(Path.GetPathRoot(drive).Length);
			return Path.Combine(networkPath.ToString().TrimEnd(), relativePath);
		}

		private bool ShareExists(string fullSharePath)
		{
			_logger.LogMessage($"Start check share exists: {fullSharePath}");
			var result = CheckShareAccess(fullSharePath);
			_logger.LogMessage($"Finished check share exists: {fullSharePath} Result: {result}");
			// Any result code outside this list means the share is treated as missing.
			return result == 1326 || result == 5 || result == 1219 || result == 86 || result == 0;
		}

		private static int CheckShareAccess(string fullSharePath)
		{
			var netResource = GetNetResourceForShare(fullSharePath);
			return CreateShareConnection(netResource, 0);
		}

		private void PromptUserForShareCredentials(string fullSharePath)
		{
			var netResource = GetNetResourceForShare(fullSharePath);
			_logger.LogMessage($"Start password prompt: {fullSharePath}");
			// This call differs from CheckShareAccess only in its flag value. Its result is
			// logged, not returned, and the caller retests access afterwards.
			var result = CreateShareConnection(netResource, 0x18);
			_logger.LogMessage($"Finish password prompt: {fullSharePath} Result: {result}");
		}

		private static int CreateShareConnection(NetResource netResource, int dwFlags)
		{
			return WNetUseConnection(IntPtr.Zero, netResource, null, null, dwFlags, null, null, null);
		}

		private static NetResource GetNetResourceForShare(string fullSharePath)
		{
			return new NetResource
			{
				dwType = 0x00000001,
				lpRemoteName = fullSharePath
			};
		}

		private static bool MachineIsAvailableOnNetwork(string fullSharePath)
		{
			using var pingSender = new Ping();
			try
			{
				// A UNC path such as \\srv\DTXCommon parses as a file URI whose Host is srv. IP
				// literals are pinged directly and names are resolved by Ping, each with a 1000 ms
				// timeout. Any exception counts as unavailable.
				var hostName = new Uri(fullSharePath).Host;
				PingReply reply;
				if (IPAddress.TryParse(hostName, out var ip))
					reply = pingSender.Send(ip, 1000);
				else
					reply = pingSender.Send(hostName, 1000);
				return reply != null && reply.Status == IPStatus.Success;
			}
			catch 
			{
				return false;
			}
		}

		private static bool FullAccessToPathAvailable(string fullSharePath)
		{
			if (string.IsNullOrEmpty(fullSharePath)) return false;

			try
			{
				// A missing file, denied access or a lock throws here, and the method returns
				// false.
				using var stream = File.Open(Path.Combine(fullSharePath, "PelneroSQL", "DtxData.inf"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				return stream.CanRead && stream.CanWrite;
			}
			catch
			{
				return false;
			}
		}

		private static string BuildSharePath(string remoteComputerName, string shareName)
		{
			// With server srv on Windows, this builds \\srv\DTXCommon.
			return Path.Combine($"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}{remoteComputerName}", shareName);
		}

		private bool ShareCanBeAccessed(string fullSharePath)
		{
			if (FullAccessToPathAvailable(fullSharePath))
			{
				_logger.LogMessage($"{fullSharePath} full access");
				return true;
			}

			if (!MachineIsAvailableOnNetwork(fullSharePath))
			{
				_logger.LogMessage($"{fullSharePath} machine is not available");
				return false;
			}

			if (ShareAlreadyAccessible(fullSharePath)) return false;

			if (!ShareExists(fullSharePath))
			{
				_logger.LogMessage($"{fullSharePath} fullSharePath does not exist");
				return false;
			}

			// Loops while the user answers Yes, and stops early once the file opens or the share
			// lists a subfolder. The final answer depends only on the read/write test, so a share
			// that can only be listed still returns false.
			while (AskToAccess(fullSharePath))
			{
				ClearCachedConnections(fullSharePath);
				PromptUserForShareCredentials(fullSharePath);

				if (FullAccessToPathAvailable(fullSharePath) || ShareAlreadyAccessible(fullSharePath)) break;
			}

			return FullAccessToPathAvailable(fullSharePath);
		}

		private static bool AskToAccess(string fullSharePath)
		{
			var result = MessageBox.Show($"Pelnero was unable to access\r\n\"{fullSharePath}\"\r\nwith full read/write access.\r\n\r\nWould you like to connect using different credentials?",
				"SollaRia",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation,
				MessageBoxDefaultButton.Button1);
			return result == DialogResult.Yes;
		}

		private void ClearCachedConnections(string fullSharePath)
		{
			// Mapped drives pointing at this host (compared case-insensitively) are disconnected
			// by their two-character drive name, and then the share itself is disconnected. This
			// means the prompt starts with no existing connection to that server.
			var serverName = new Uri(fullSharePath).Host;
			var drives = FindAllMappedDrives();
			
			foreach (var drive in drives)
				if (new Uri(GetMappedDriveNetworkPath(drive.Name)).Host.Equals(serverName, StringComparison.InvariantCultureIgnoreCase))
					CloseOpenShare(drive.Name.Substring(0, 2));

			CloseOpenShare(fullSharePath);
		}

		private IEnumerable<DriveInfo> FindAllMappedDrives()
		{
			// Only network drives that are ready are kept. Their names are logged as, for example,
			// "[Z:\][Y:\]".
			var drives = Array.FindAll(DriveInfo.GetDrives(), drive => drive.DriveType == DriveType.Network && drive.IsReady);
			var driveNames = drives.Aggregate(string.Empty, (current, networkDrive) => current + $"[{networkDrive.Name}]");
			_logger.LogMessage($"Network Drives Found: {driveNames}");
			return drives;
		}

		private bool ShareAlreadyAccessible(string fullSharePath)
		{
			try
			{
				// Returns true only when at least one top-level subfolder is listed. A readable
				// share with no subfolders, or one whose listing throws, returns false.
				if (Directory.EnumerateDirectories(fullSharePath, "*.*", SearchOption.TopDirectoryOnly).Any())
				{
					_logger.LogMessage($"{fullSharePath} cannot be accessed due to file level permissions that must be fixed at the server");
					return true;
				}
			}
			catch (Exception ex)
			{
				_logger.LogMessage("checking share accessibility threw an exception " + ex.Message);
			}

			return false;
		}
	}
}
