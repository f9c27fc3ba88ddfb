using System;
using System.Globalization;

namespace Telerik.Versioning
{
	/// <summary>
	/// One version of a content item in one culture.
	/// </summary>
	public interface IVersionItem
	{
		Guid ID { get; }

		CultureInfo Culture { get; }

		int Version { get; }

		bool Locked { get; set; }

		IVersionData[] Data { get; set; }
	}
}
