// Stand-in for the maker's ValteMex.Common.Net credential helper.
using System.Net;

namespace ValteMex.Common.Net
{
	public static class NetworkCredentialHelper
	{
		/// <summary>
		/// Creates a network credential from a user name that may carry its domain as DOMAIN\user.
		/// </summary>
		public static NetworkCredential GetNetworkCredential(string username, string password)
		{
			int separator = username.IndexOf('\\');
			if (separator < 0)
				return new NetworkCredential(username, password);

			return new NetworkCredential(username.Substring(separator + 1), password, username.Substring(0, separator));
		}
	}
}
