using System;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace BelbeTec.Business
{
	/// <summary>
	/// Helpers shared by the web parts.
	/// </summary>
	public sealed class Utility
	{
		private Utility()
		{
		}

		/// <summary>
		/// Reads a value of the given key under HKEY_LOCAL_MACHINE; null when there is none.
		/// </summary>
		public static string GetRegistryValue(string key_, string name_)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(key_))
			{
				return key == null ? null : (string) key.GetValue(name_);
			}
		}

		/// <summary>
		/// Ends the impersonation of the current thread (Win32 RevertToSelf).
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "RevertToSelf", SetLastError = true)]
		public static extern bool RevertToSelfW();

		/// <summary>
		/// Formats a time as UTC in the form the data's startTime column holds.
		/// </summary>
		public static string FormatDateTimeUtc(DateTime dateTime_)
		{
			return dateTime_.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Accepts valid server certificates, and the untrusted one of a portal on the local host.
	/// </summary>
	public class LocalCertificatePolicy : ICertificatePolicy
	{
		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
		{
			return certificateProblem == 0 || (request != null && request.RequestUri.IsLoopback);
		}
	}
}
