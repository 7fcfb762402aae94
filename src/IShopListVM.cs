/// <summary>
/// The product list view of a shop modal (ShopViewModel): builds one view per package of the
/// model and gives them back to their pool on release.
/// </summary>
public interface IShopListVM
{
	void AttachModel(ShopModel model);

	void Release();
}
