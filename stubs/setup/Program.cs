// Stand-in for the Pelnero workstation setup.exe, a host program that is not rebuilt here: says that it was
// started and from which folder, to stdout and to PelneroSetup.log in the temp folder. Its file version is set
// when it is built (dotnet build -p:FileVersion=...).
using System;
using System.IO;

internal static class Program
{
	private static void Main()
	{
		var line = $"Pelnero setup started in {AppDomain.CurrentDomain.BaseDirectory}";
		Console.WriteLine(line);
		File.AppendAllText(Path.Combine(Path.GetTempPath(), "PelneroSetup.log"), line + Environment.NewLine);
	}
}
