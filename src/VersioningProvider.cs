/*
 * Declares, as abstract members of a ProviderBase subclass, the operations a versioning store
 * offers: application variables, creating, saving, rolling back and deleting versions, and reading
 * items, version numbers and cultures of an item by its Guid. It holds no state or logic; every
 * member is abstract, so a concrete provider such as the one Program uses supplies all of the
 * behavior.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Globalization;

namespace Telerik.Versioning
{
	/// <summary>
	/// A provider that stores numbered versions of content items per culture, with their data,
	/// locks and variables.
	/// </summary>
	public abstract class VersioningProvider : ProviderBase
	{
		public abstract string Application { get; }

		public abstract void SetVariable(string name, string value);

		/// <summary>
		/// The @ prefix lets the parameter be named global.
		/// </summary>
		public abstract void SetVariable(string name, string value, bool @global);

		public abstract string GetVariable(string name);

		public abstract string GetVariable(string name, bool @global);

		public abstract IVersionItem CreateItem(Guid id);

		public abstract IVersionItem CreateItem(Guid id, CultureInfo culture, IVersionData[] data);

		public abstract IVersionItem CreateItem(Guid id, CultureInfo culture, IVersionData[] data, bool save);

		public abstract void SaveItem(IVersionItem item);

		public abstract void RollbackItem(Guid id, CultureInfo culture, int version);

		public abstract void DeleteLastVersion(Guid id, CultureInfo culture);

		public abstract void DeleteItem(Guid id);

		public abstract void DeleteItem(Guid id, CultureInfo culture, int version);

		public abstract void DeleteItem(IVersionItem item);

		public abstract IVersionItem GetNewVersion(Guid id, CultureInfo culture);

		public abstract void CommitChanges(Guid id, CultureInfo culture);

		public abstract IVersionItem GetItem(Guid id, CultureInfo culture);

		public abstract IVersionItem GetItem(Guid id, CultureInfo culture, int version);

		public abstract IList GetItems(Guid id);

		public abstract IList GetItems(Guid id, CultureInfo culture);

		public abstract IList GetItems(Guid id, CultureInfo culture, int version);

		/// <summary>
		/// The from and max arguments page the list; count is passed by ref, so an implementation
		/// can hand a total back through it.
		/// </summary>
		public abstract IList GetItems(Guid id, CultureInfo culture, int from, int max, ref int count);

		public abstract int GetVersion(Guid id, CultureInfo culture);

		public abstract IList<CultureInfo> GetCultures(Guid id);
	}
}
