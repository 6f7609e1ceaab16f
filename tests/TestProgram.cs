using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SollaRia.Tests
{
	/// <summary>
	/// What the tests share: one log, as the program has, and answers to the program's own dialogs, each
	/// answered once, on the dialog's own thread.
	/// </summary>
	internal static class TestProgram
	{
		public static readonly Logger Logger = new Logger();

		// Each search leaves two pool threads blocked, as the program does once: its receiver and its pacifier.
		static TestProgram() => ThreadPool.SetMinThreads(64, 64);

		private static readonly HashSet<Form> Answered = new HashSet<Form>();

		public static void Answer<T>(Action<T> answer, Func<T, bool> which = null) where T : Form
		{
			for (var tries = 0; tries < 400; tries++)
			{
				var form = Application.OpenForms.OfType<T>().ToList()
					.FirstOrDefault(f => f.Visible && !Answered.Contains(f) && (which == null || which(f)));
				if (form != null)
				{
					Answered.Add(form);
					form.Invoke(new Action(() => answer(form)));
					return;
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException($"No {typeof(T).Name} showed");
		}

		public static void AnswerMessageBox(DialogResult result) =>
			Answer<Form>(form => form.DialogResult = result, form => form.GetType().Name == "MessageBoxForm");
	}
}
