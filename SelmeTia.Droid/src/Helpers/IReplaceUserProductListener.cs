using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Told by ReplaceUserProductHelper when a medicine has been added or has replaced a user product.
    /// </summary>
    public interface IReplaceUserProductListener
    {
        /// <summary>
        /// success says whether the change worked; check it before relying on userProduct.
        /// </summary>
        void UserProductReplaced(bool success, UserProduct userProduct);
    }
}
