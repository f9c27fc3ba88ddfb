// Stand-ins for the host CMS's helpers that this library calls; the host is not here.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Text.RegularExpressions;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik
{
	public static class ApplicationHelper
	{
		/// <summary>
		/// The application whose rows a provider reads and writes: applicationName, else "/".
		/// </summary>
		public static string GetApplication(NameValueCollection config)
		{
			string application = config["applicationName"];
			return String.IsNullOrEmpty(application) ? "/" : application;
		}
	}
}

namespace Telerik.DataAccess
{
	public static class NolicsHelper
	{
		/// <summary>
		/// The mapper's data provider for the named connection string; it becomes the default one.
		/// </summary>
		public static OdbDataProvider SetConnection(string connectionStringName, string name)
		{
			ConnectionStringSettings settings = String.IsNullOrEmpty(connectionStringName) ? null : ConfigurationManager.ConnectionStrings[connectionStringName];
			if (settings == null) throw new ConfigurationErrorsException("No connection string is named '" + connectionStringName + "'.");
			OdbDataProvider provider = settings.ProviderName == "System.Data.SqlClient"
				? new SqlServer2005Provider(settings.ConnectionString)
				: new SQLDataProvider(settings.ProviderName, settings.ConnectionString);
			OdbDataProvider.Default = provider;
			return provider;
		}
	}
}

namespace Telerik.DataAccess.CustomTypes
{
	/// <summary>
	/// A DATETIME column that each insert or update stamps with the UTC time of the write.
	/// </summary>
	public class UtcModifiedValueAttribute : ValueAttribute
	{
		internal override string SqlType
		{
			get { return "DATETIME"; }
		}

		internal override object WriteStamp()
		{
			return DateTime.UtcNow;
		}

		public static DateTime ValueFromDS(object value)
		{
			return value == null ? DateTime.MinValue : DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Utc);
		}

		public static object ValueToDS(DateTime value)
		{
			return value;
		}
	}
}

namespace Telerik.Cms.Web
{
	public static class LinkParser
	{
		private static readonly Regex dynamicLink = new Regex(
			@"\b(?:href|src)\s*=\s*[""']?\[\w+\]\{?[0-9a-f]{8}(?:-[0-9a-f]{4}){3}-[0-9a-f]{12}", RegexOptions.IgnoreCase);

		/// <summary>
		/// True when an href or src links to a page or file by its id: a bracketed provider name
		/// followed by a Guid, such as [Pages] and the page's id.
		/// </summary>
		public static bool ContainsDynamicLinks(string content)
		{
			return !String.IsNullOrEmpty(content) && dynamicLink.IsMatch(content);
		}
	}
}
