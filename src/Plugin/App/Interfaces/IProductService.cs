using Resto.Front.Api.Data.Assortment;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// A lookup by number gives null for a number that several products share.
    /// </summary>
    public interface IProductService
    {
        /// <summary>The product with this id, or else with this number (SKU).</summary>
        IProduct GetProductByIdentifier(string identifier);
    }
}
