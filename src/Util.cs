using System.Threading;

namespace Telerik.Versioning.Data
{
	internal static class Util
	{
		/// <summary>
		/// The name of the user the host runs the current request for.
		/// </summary>
		public static string GetCurrentUserName()
		{
			return Thread.CurrentPrincipal.Identity.Name;
		}
	}
}
