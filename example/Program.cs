using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using Telerik.Versioning;
using Telerik.Versioning.Data;

// Does the host's part: starts the provider from App.config, stores the key=value pairs given on
// the command line as a new item and prints the last version read back.
class Program
{
	static void Main(string[] args)
	{
		Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(Environment.UserName), new string[0]);
		DefaultProvider provider = new DefaultProvider();
		provider.Initialize("Versioning", new NameValueCollection(ConfigurationManager.AppSettings));

		IVersionData[] data = new IVersionData[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			string[] pair = args[i].Split(new char[] { '=' }, 2);
			data[i] = new VersionData(pair[0], pair.Length > 1 ? pair[1] : String.Empty);
		}
		IVersionItem created = provider.CreateItem(Guid.NewGuid(), CultureInfo.InvariantCulture, data);
		provider.SaveItem(created);

		VersionItem item = (VersionItem)provider.GetItem(created.ID, created.Culture);
		Console.WriteLine("id: {0}", item.ID);
		Console.WriteLine("version: {0}", item.Version);
		Console.WriteLine("culture: {0}", item.Culture.LCID);
		Console.WriteLine("modifier: {0}", item.Modifier);
		Console.WriteLine("locked: {0}", item.Locked);
		foreach (IVersionData value in item.Data)
		{
			Console.WriteLine("{0} = {1}", value.Key, value.Data);
		}
	}
}
