using System;
using System.Text.RegularExpressions;
using System.Net;

namespace Alnenix.Utilities
{
	public static class StringUtils
	{
		public static string WrapWithDblQuotes(string whatToWrap)
		{
			return "\"" + whatToWrap + "\"";
		}

		public static string WrapWithDblQuotesIfHasSpace(string whatToWrap)
		{
			// Only the space character counts. Tabs and other whitespace do not trigger quoting.
			if (whatToWrap.IndexOf(" ") >= 0)
			{
				return "\"" + whatToWrap + "\"";
			}
			return whatToWrap;
		}

		/// <summary>
		/// This checks whether the supplied string is null or "" and returns
		/// "" if so. Otherwise returns the source.
		/// </summary>
		/// <param name="source">The source string</param>
		public static string NonNullString(string source)
		{
			return NonNullString(source, "");
		}

		public static string NonNullString(string source, string defaultValue)
		{
			// An empty source is treated like null, and defaultValue is returned even if it is
			// null.
			if (string.IsNullOrEmpty(source))
			{
				return defaultValue;
			}
			else
			{
				return source;
			}
		}

		public static string GetNamedArgument(string[] args, string namedArgument)
		{
			// Look through all the args and look for the one we want
			for (int i = 0; i < args.Length; ++i)
			{
				// This is a prefix match, so "-out" also matches "-output". The first match wins.
				// A flag in the last position returns "", just like a missing flag.
				if (args[i].StartsWith(namedArgument))
				{
					// Check that there are enough args for this to work.
					if (i + 1 < args.Length)
					{
						// Return the next arg which is the value we want.
						return args[i + 1];
					}
					else
					{
						return "";
					}
				}
			}

			// We didn't find what we were looking for
			return "";
		}

		public static bool HasNamedArgument(string[] args, string namedArgument)
		{
			// Look through all the args and look for the one we want
			for (int i = 0; i < args.Length; ++i)
			{
				// Uses the same prefix rule as GetNamedArgument.
				if (args[i].StartsWith(namedArgument))
				{
					return true;
				}
			}

			// We didn't find what we were looking for
			return false;
		}

		/// <summary>
		/// This function checks for a valid IP address.
		/// </summary>
		/// <param name="address">string representation of an IP Address</param>
		/// <returns>true if address is an IP address</returns>
		public static bool IsValidIpAddress(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				return false;
			}
			IPAddress ipAddr;
			// Accepts both IPv4 and IPv6 text.
			return IPAddress.TryParse(address, out ipAddr);
		}

		/// <summary>
		/// This function checks for a valid machine name. 
		/// </summary>
		/// <param name="machineName">string representation of a machine name</param>
		/// <returns>true if machine name is in the right format</returns>
		public static bool IsValidMachineName(string machineName)
		{
			//http://regexlib.com/REDetails.aspx?regexp_id=1245
			Regex regexMachineName = new Regex(@"^(([a-zA-Z]|[a-zA-Z][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z]|[A-Za-z][A-Za-z0-9\-_]*[A-Za-z0-9])$");
			// Dots separate the labels. Underscores are allowed only in the last label, and a
			// label cannot start or end with a hyphen.
			return regexMachineName.IsMatch(machineName);
		}
	}
}
