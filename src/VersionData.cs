/*
 * Holds an immutable key/data pair with a dynamic-links flag; Copy builds a new instance that
 * shares the same data reference, so a mutable data object is shared between original and copy.
 */
namespace Telerik.Versioning
{
	public class VersionData : IVersionData
	{
		private readonly string key;
		private readonly object data;
		private readonly bool hasDynamicLinks;

		public VersionData(string key, object data)
			: this(key, data, false)
		{
		}

		public VersionData(string key, object data, bool hasDynamicLinks)
		{
			this.key = key;
			this.data = data;
			this.hasDynamicLinks = hasDynamicLinks;
		}

		public string Key
		{
			get { return key; }
		}

		public object Data
		{
			get { return data; }
		}

		public bool HasDynamicLinks
		{
			get { return hasDynamicLinks; }
		}

		public IVersionData Copy()
		{
			return new VersionData(key, data, hasDynamicLinks);
		}
	}
}
