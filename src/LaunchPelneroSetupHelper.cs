/*
 * Picks which install folder under a share's Installs directory to run setup from, and starts its
 * setup.exe. A folder counts as an install when it holds Pelnero Startup.msi (found at any depth
 * below Installs) and also has setup.exe directly inside it. GetPelneroInstallDirectory then
 * chooses in this order: the folder whose setup.exe major and minor version match the
 * Release_Version line in PelneroSQL\DtxData.inf, then the only folder, then the folder with the
 * lowest setup.exe file version, then the first folder found. LaunchSetup is static and is called
 * separately with the chosen directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SollaRia
{
	public class LaunchPelneroSetupHelper
	{
		private readonly Logger _logger;

		private const string SetupExe = "setup.exe";

		public LaunchPelneroSetupHelper(Logger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Returns a full directory path, or null when Installs is missing or holds no valid
		/// install. Example: two folders have setup.exe versions 5.1 and 4.9, and the release
		/// version is 4.9, so the 4.9 folder is chosen.
		/// </summary>
		public string GetPelneroInstallDirectory(string fullSharePath)
		{
			var installsDirectory = Path.Combine(fullSharePath, "Installs");
			if (!Directory.Exists(installsDirectory))
			{
				_logger.LogMessage($"Install directory not found: [{installsDirectory}]");
				return null;
			}

			// if none of the installs are full installs, it's not a valid install
			var validInstallDirectories = GetValidInstallDirectories(installsDirectory);
			if (!validInstallDirectories.Any()) return null;

			var releaseInstallDirectory = GetReleaseVersionInstallDirectory(fullSharePath, validInstallDirectories, installsDirectory);
			if (!string.IsNullOrEmpty(releaseInstallDirectory)) return releaseInstallDirectory;

			if (validInstallDirectories.Count == 1) return Path.Combine(installsDirectory, validInstallDirectories.First());

			// if we got here, there is more than one install folder and no folders matched up release versions
			// take the oldest install as the folder to use, if something goes wrong take the first install
			var oldestFolder = FindOldestInstall(validInstallDirectories, installsDirectory);
			if (!string.IsNullOrEmpty(oldestFolder)) return oldestFolder;
			// This is reached when no setup.exe version could be read, because FindOldestInstall
			// then returns an empty string.
			return Path.Combine(installsDirectory, validInstallDirectories.First());
		}

		private string GetReleaseVersionInstallDirectory(string fullSharePath, List<string> validInstallDirectories, string installsRootDirectory)
		{
			var releaseVersion = GetReleaseVersionFromDtxDataInf(fullSharePath);
			if (releaseVersion != null)
				foreach (var directory in validInstallDirectories)
					try
					{
						// The entries in validInstallDirectories are already full paths.
						// Path.Combine drops earlier arguments when a later one is rooted, so this
						// yields the entry plus setup.exe.
						var fileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(installsRootDirectory, directory, SetupExe));
						if (fileVersionInfo?.FileMajorPart != releaseVersion.Major || fileVersionInfo.FileMinorPart != releaseVersion.Minor)
							continue;
						_logger.LogMessage($"Valid install folder located for release version [{directory}]");
						return Path.Combine(installsRootDirectory, directory);
					}
					catch (Exception ex)
					{
						_logger.LogMessage($"Error comparing install versions to release {ex.Message}");
					}

			_logger.LogMessage($"No valid install folder located for release version {releaseVersion}");
			return null;
		}

		private List<string> GetValidInstallDirectories(string installsRootDirectory)
		{
			var goodInstalls = new List<string>();
			foreach (var versionFolder in new DirectoryInfo(installsRootDirectory)
				.EnumerateFiles("Pelnero Startup.msi", SearchOption.AllDirectories)
				.Select(d => d.Directory?.FullName).Where(directory => IsPelneroInstallDirectoryValid(Path.Combine(installsRootDirectory, directory))))
			{
				goodInstalls.Add(versionFolder);
				_logger.LogMessage($"[{versionFolder}] is a valid full install, adding to list");
			}

			return goodInstalls;
		}

		private string FindOldestInstall(List<string> validInstallDirectories, string installsRootDirectory)
		{
			// This sentinel is above any real version, so the first readable setup.exe replaces
			// it.
			var lowestVersion = new Version(999, 999, 999, 999);
			var lowestVersionDirectory = string.Empty;
			foreach (var validInstallDirectory in validInstallDirectories)
				try
				{
					var validInstallPath = Path.Combine(installsRootDirectory, validInstallDirectory);
					// FileVersion must parse as two to four numeric parts. A null or unparsable
					// string throws, and that folder is skipped after logging.
					var version = new Version(FileVersionInfo.GetVersionInfo(Path.Combine(validInstallPath, SetupExe)).FileVersion);
					if (version >= lowestVersion) continue;
					lowestVersion = version;
					lowestVersionDirectory = validInstallPath;
					_logger.LogMessage($"Updated oldest install found to [{lowestVersionDirectory}]");
				}
				catch (Exception ex)
				{
					_logger.LogMessage($"Error while determining oldest install {ex.Message}");
				}

			return lowestVersionDirectory;
		}

		private Version GetReleaseVersionFromDtxDataInf(string fullSharePath)
		{
			try
			{
				var dtxDataInfFile = Path.Combine(fullSharePath, "PelneroSQL", "DtxData.inf");
				var fileLines = File.ReadAllLines(dtxDataInfFile);
				foreach (var line in fileLines)
					if (line.StartsWith("Release_Version"))
					{
						// Takes the text after the first '=': "Release_Version = 4.2" gives 4.2.
						// Without an '=' the index is -1, so the whole line is parsed, the parse
						// fails, and the method returns null. Only the first matching line is
						// read.
						var version = Version.Parse(line.Substring(line.IndexOf('=') + 1).Trim());
						_logger.LogMessage($"Release version found {version}");
						return version;
					}
			}
			catch (Exception ex)
			{
				_logger.LogMessage($"Error getting Release version: {ex.Message}");
			}

			_logger.LogMessage("Release version not found");
			return null;
		}

		private static bool IsPelneroInstallDirectoryValid(string installPath)
		{
			// With a pattern and no search option, EnumerateFiles looks only at the top level.
			return new DirectoryInfo(installPath)
				.EnumerateFiles(SetupExe)
				.Any(f => f.Exists);
		}

		public static bool LaunchSetup(string setupDirectory, Logger logger)
		{
			var setupFullPath = Path.Combine(setupDirectory, SetupExe);

			try
			{
				// Returns true only when a process object comes back. A missing file or a refused
				// launch throws and is reported as false.
				return Process.Start(setupFullPath) != null;
			}
			catch (Exception ex)
			{
				logger.LogMessage($"Exception when attempting to start setup: {ex.Message}");
				return false;
			}
		}
	}
}
