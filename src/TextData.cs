/*
 * Adds the version-data contract to TextData: Data reads and writes the private text, and Copy
 * clones some fields.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Dynamic;
using Nolics.ORMapper.ActiveQuery;
using Telerik.Cms.Web;

namespace Telerik.Versioning.Data 
{
	[NObject(TableName="sf_VrsTxtData")]
	[DataSource]
	public partial class TextData : IVersionData
	{
		#region IVersionData Members

		public object Data
		{
			get
			{				
				return DataImpl;
			}
			set
			{
				// Only entries keyed "Content" have HasDynamicLinks recomputed. A null Key throws
				// here.
				if(Key.Equals("Content"))
					HasDynamicLinks = LinkParser.ContainsDynamicLinks((string)value);

				DataImpl = (string)value;
			}
		}

		public IVersionData Copy()
		{
			// ItemID, CultureID, Version and TypeCode keep their defaults in the copy.
			TextData copy = new TextData();
			copy.Application = Application;
			copy.Key = Key;
			copy.DataImpl = DataImpl;
			copy.HasDynamicLinks = HasDynamicLinks;

			return copy;
		}

		#endregion				
	}
}
