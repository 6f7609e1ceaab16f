/*
 * Tests share lookup, install-folder choice and setup launch against real folders under the temp
 * directory. A server name is a temp path without its leading slash, so the helper's
 * //server/share path resolves to that folder. Every test makes fresh GUID-named folders, so tests
 * never see each other's files. Copies of setup.exe come from builds of the setup program, one per
 * file version.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SollaRia.Tests
{
	/// <summary>
	/// Jobs 3 to 5: reach the share, pick the install folder, launch its setup.exe. Shares lie under the temp
	/// folder: a server named "tmp/sollaria-…" has its share //tmp/sollaria-…/DTXCommon in /tmp/sollaria-….
	/// </summary>
	public class ShareAndSetupTests
	{
		private static string NewTempPath() => Path.Combine(Path.GetTempPath(), "sollaria-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Four levels up from the test binaries leads to the folder holding out/setup; version
		/// picks the build subfolder, such as 1.2.0.0.
		/// </summary>
		private static string SetupExe(string version) =>
			Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../out/setup", version, "setup.exe");

		private static void WriteDtxDataInf(string share, string releaseVersion)
		{
			Directory.CreateDirectory(Path.Combine(share, "PelneroSQL"));
			// The helper is expected to read the Release_Version key from this file in the share's
			// PelneroSQL folder.
			File.WriteAllText(Path.Combine(share, "PelneroSQL", "DtxData.inf"), $"[Pelnero]\r\nRelease_Version={releaseVersion}\r\n");
		}

		private static string AddInstall(string share, string folder, string setupVersion, bool withMsi = true)
		{
			var directory = Directory.CreateDirectory(Path.Combine(share, "Installs", folder)).FullName;
			// A null setupVersion leaves out setup.exe, and withMsi false leaves out the msi,
			// giving folders the helper must pass over.
			if (setupVersion != null) File.Copy(SetupExe(setupVersion), Path.Combine(directory, "setup.exe"));
			if (withMsi) File.WriteAllText(Path.Combine(directory, "Pelnero Startup.msi"), "");
			return directory;
		}

		[Fact]
		public void GetValidSharePathTakesDtxCommonElseCommonElseNone()
		{
			var serverName = NewTempPath().TrimStart('/');
			var helper = new NetworkShareAccessHelper(TestProgram.Logger);
			// With no DtxData.inf anywhere, the result is empty, not null. Common counts once it
			// has the file, and DTXCommon wins as soon as it has one too.
			Assert.Equal(string.Empty, helper.GetValidSharePath(serverName));
			WriteDtxDataInf($"/{serverName}/Common", "1.0");
			Assert.Equal($"//{serverName}/Common", helper.GetValidSharePath(serverName));
			WriteDtxDataInf($"/{serverName}/DTXCommon", "1.0");
			Assert.Equal($"//{serverName}/DTXCommon", helper.GetValidSharePath(serverName));
		}

		[Fact]
		public void AShareWithoutReadWriteAccessOffersOtherCredentialsUntilTheUserDeclines()
		{
			var serverName = NewTempPath().TrimStart('/');
			// The share folder exists but is empty. The helper is expected to ask twice in message
			// boxes, answered Yes and then No, and end with an empty path.
			Directory.CreateDirectory($"/{serverName}/DTXCommon");
			var answered = Task.Run(() =>
			{
				TestProgram.AnswerMessageBox(DialogResult.Yes);
				TestProgram.AnswerMessageBox(DialogResult.No);
			});
			Assert.Equal(string.Empty, new NetworkShareAccessHelper(TestProgram.Logger).GetValidSharePath(serverName));
			answered.Wait();
		}

		[Fact]
		public void GetPelneroInstallDirectoryTakesTheReleaseVersionElseTheOnlyElseTheOldest()
		{
			var share = NewTempPath();
			WriteDtxDataInf(share, "2.0");
			var helper = new LaunchPelneroSetupHelper(TestProgram.Logger);
			Assert.Null(helper.GetPelneroInstallDirectory(share));

			AddInstall(share, "no-msi", "2.0.0.0", withMsi: false);
			AddInstall(share, "no-setup", null);
			// Neither folder counts: one has setup.exe but no msi, the other an msi but no
			// setup.exe.
			Assert.Null(helper.GetPelneroInstallDirectory(share));

			var oldInstall = AddInstall(share, "old", "1.2.0.0");
			Assert.Equal(oldInstall, helper.GetPelneroInstallDirectory(share));

			var newInstall = AddInstall(share, Path.Combine("2.0", "new"), "2.0.0.0");
			Assert.Equal(newInstall, helper.GetPelneroInstallDirectory(share));

			WriteDtxDataInf(share, "9.9");
			Assert.Equal(oldInstall, helper.GetPelneroInstallDirectory(share));
		}

		[Fact]
		public void LaunchSetupStartsTheFoldersSetupExe()
		{
			var directory = Directory.CreateDirectory(NewTempPath()).FullName;
			// Without setup.exe, LaunchSetup returns false. Once the copy exists, the started
			// program appends its folder to PelneroSetup.log, which is polled up to 100 times at
			// 100 ms because the entry can land after LaunchSetup returns.
			Assert.False(LaunchPelneroSetupHelper.LaunchSetup(directory, TestProgram.Logger));

			File.Copy(SetupExe("1.2.0.0"), Path.Combine(directory, "setup.exe"));
			Assert.True(LaunchPelneroSetupHelper.LaunchSetup(directory, TestProgram.Logger));
			var setupLog = Path.Combine(Path.GetTempPath(), "PelneroSetup.log");
			for (var tries = 0; tries < 100 && !(File.Exists(setupLog) && File.ReadAllText(setupLog).Contains(directory)); tries++)
				Thread.Sleep(100);
			Assert.Contains(directory, File.ReadAllText(setupLog));
		}
	}
}
