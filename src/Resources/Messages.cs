/*
 * Holds the library's error and description texts as compile-time constants; the ones containing
 * {0} are composite format strings that need one argument.
 */
namespace Telerik.Versioning.Data.Resources
{
	/// <summary>
	/// The texts of the errors and descriptions this library gives.
	/// </summary>
	public static class Messages
	{
		public const string ItemBelongsToOtherProvider = "The item belongs to another versioning provider.";

		public const string ItemHasNotBeenCreated = "The item has not been created.";

		public const string CannotCreateItemLocked = "Cannot create a new version: the last version of the {0} is locked.";

		public const string DefaultProviderDescription = "Stores the versions of content items in a database.";

		public const string UnsupportedTypeCode = "Unsupported type code of stored data: {0}.";

		public const string UnsupportedType = "Unsupported type of data: {0}.";
	}
}
