using Nolics.ORMapper.Dynamic;

namespace Telerik.Versioning.Data
{
	/// <summary>
	/// A query over the stored versions, built from conditions in code.
	/// </summary>
	public class VersionsQuery : DynamicQuery<VersionItem>
	{
	}
}
