using NestedSet;

namespace Catalog {
	/// <summary>
	/// Information about product.
	/// </summary>
	public interface IProductInfo	{
		/// <summary>
		/// ID is marked to be skipped by the NestedSet Ignore attribute; CatalogID is not.
		/// </summary>
		[Ignore]
		int ID{
			set;
			get;
		}

		int CatalogID{
			set;
			get;
		}
	}
}//namespace
