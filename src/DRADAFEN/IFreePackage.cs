/*
 * Contract for a free package that exposes its SKU, its first product and its free type.
 */
namespace DRADAFEN
{
    public interface IFreePackage
    {
        string GetSku();

        IAPProduct GetFirstProduct();

        IFreePackageType GetFreeType();
    }
}
