/*
 * Runs setup as a chain of steps, each feeding the next: detect a server name, check a share on
 * it, find an install directory under that share, then launch setup from there. Each failed step
 * shows an error box, logs, and returns its own code from -1 to -4. A cancel returns -5 without a
 * message. Success sends a tracking request and returns 0.
 */
using System.Windows.Forms;

namespace SollaRia
{
	internal static class Program
	{
		private static int Main()
		{
			var logger = new Logger();
			Application.EnableVisualStyles();

			var serverBroadcastHelper = new ServerNameBroadcastHelper(logger);
			var serverName = serverBroadcastHelper.GetServerName(30);
			// The null check must come first: IsNullOrWhiteSpace is also true for null, so
			// otherwise a cancel would be reported as no server found.
			if (serverName == null)
			{
				logger.LogMessage("User cancelled");
				return -5;
			}

			if (string.IsNullOrWhiteSpace(serverName))
			{
				MessageBox.Show(@"No Pelnero server detected, unable to continue.", @"SollaRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				logger.LogMessage("error -1, no server name");
				return -1;
			}

			var networkShareAccessHelper = new NetworkShareAccessHelper(logger);
			var fullSharePath = networkShareAccessHelper.GetValidSharePath(serverName);
			if (string.IsNullOrWhiteSpace(fullSharePath))
			{
				MessageBox.Show(@"Unable to verify full read/write access to Pelnero network share on server, unable to continue.", @"SollaRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				logger.LogMessage("error -2, no valid share access");
				return -2;
			}

			logger.LogMessage($"Valid share found was {fullSharePath}");

			var launchSetupHelper = new LaunchPelneroSetupHelper(logger);
			var installDirectory = launchSetupHelper.GetPelneroInstallDirectory(fullSharePath);
			if (string.IsNullOrWhiteSpace(installDirectory))
			{
				MessageBox.Show(@"Unable to locate valid Pelnero install on server, unable to continue.", @"SollaRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				logger.LogMessage("error -3, no valid install found");
				return -3;
			}

			logger.LogMessage($"Starting setup.exe in directory {installDirectory}");
			if (!LaunchPelneroSetupHelper.LaunchSetup(installDirectory, logger))
			{
				MessageBox.Show(@"Install failed to launch, unable to continue.", @"SollaRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				logger.LogMessage("error -4, install failed to launch");
				return -4;
			}

			logger.LogMessage("Setup successfully launched");
			// Reached only after setup launched, so only successful runs are tracked.
			TrackingHelper.OpenTrackUrl("RunSetup");
			return 0;
		}
	}
}
