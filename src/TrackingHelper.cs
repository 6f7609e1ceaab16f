/*
 * Sends a tracking request by downloading a text file whose URL contains the given segment, then
 * deletes the download. It uses the default proxy with the current user's credentials, and any
 * exception is swallowed.
 */
using System.IO;
using System.Net;

namespace SollaRia
{
	public static class TrackingHelper
	{
		public static void OpenTrackUrl(string urlSegment)
		{
			try
			{
				var url = $"https://vendor-support.example/SupportTools/WorkstationInstall/{urlSegment}/Tracking.txt";
				var tempFile = Path.GetTempFileName();
				using var wc = new WebClient();
				var proxy = WebRequest.DefaultWebProxy;
				proxy.Credentials = CredentialCache.DefaultCredentials;
				wc.Proxy = proxy;
				wc.DownloadFile(url, tempFile);
				File.Delete(tempFile);
			}
			catch
			{
			}
		}
	}
}
