namespace Telerik.Versioning
{
	/// <summary>
	/// One keyed value of a version's data.
	/// </summary>
	public interface IVersionData
	{
		string Key { get; }

		object Data { get; }

		bool HasDynamicLinks { get; }

		IVersionData Copy();
	}
}
