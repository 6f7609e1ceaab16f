/*
 * Runs the server-name search end to end. One task answers the dialogs the search opens, another
 * repeats a UDP server announcement, and the search itself blocks the test thread. Each test
 * scripts its answers and checks the returned name, which is null when the user quits.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SollaRia.ManuallyEnterServerName;
using SollaRia.UserValidateDetectedServerName;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SollaRia.Tests
{
	/// <summary>
	/// Jobs 1 and 2: a server's broadcast is asked about, and the name can be typed instead.
	/// </summary>
	public class FindServerTests
	{
		private static string GetServerName(string broadcastName, Action answers)
		{
			var answered = Task.Run(answers);
			var broadcasting = Task.Run(() =>
			{
				using var client = new UdpClient();
				var data = Encoding.UTF8.GetBytes($"Pelnero|Server|6600|{broadcastName}");
				while (!answered.IsCompleted)
				{
					client.Send(data, data.Length, "234.5.6.7", 6600);
					Thread.Sleep(100);
				}
			});
			// Both tasks are awaited after the search returns, so an answer that never found its
			// dialog fails the test here through Task.WaitAll.
			var serverName = new ServerNameBroadcastHelper(TestProgram.Logger).GetServerName(2);
			Task.WaitAll(answered, broadcasting);
			return serverName;
		}

		private static void AnswerValidation(DialogResult result) =>
			TestProgram.Answer<UserValidateDetectedServerNameView>(view => view.DialogResult = result);

		[Fact]
		public void YesUsesTheBroadcastServer()
		{
			Assert.Equal("yes-server", GetServerName("yes-server", () => AnswerValidation(DialogResult.Yes)));
		}

		[Fact]
		public void CancelQuits()
		{
			Assert.Null(GetServerName("cancel-server", () => AnswerValidation(DialogResult.Cancel)));
		}

		[Fact]
		public void NoIgnoresTheServerAndTheTypedNameIsTakenAfterTheTimeout()
		{
			// No dismisses the broadcast server, and the typed name is then expected to be the
			// result.
			var serverName = GetServerName("ignored-server", () =>
			{
				AnswerValidation(DialogResult.No);
				TestProgram.Answer<ManuallyEnterServerNameView>(view =>
				{
					view.Controls.OfType<TextBox>().Single().Text = "typed-server";
					((Button)view.AcceptButton).PerformClick();
				});
			});
			Assert.Equal("typed-server", serverName);
		}

		[Fact]
		public void AbortGoesToTypingWhereCancelQuits()
		{
			var serverName = GetServerName("abort-server", () =>
			{
				AnswerValidation(DialogResult.Abort);
				TestProgram.Answer<ManuallyEnterServerNameView>(view => view.DialogResult = DialogResult.Cancel);
			});
			Assert.Null(serverName);
		}
	}
}
