namespace SelmeTia.Models.UserDB
{
    // Selmetia, User and UserDefinedIntake are the Android app's names: it adds a medicine by product guid,
    // by the article guid of a scanned barcode, or as the user's own product.
    public enum UserProductType
    {
        Product,
        Article,
        Own,
        /// <summary>
        /// Aliases only: each has the same value as the member it names.
        /// </summary>
        Selmetia = Product,
        User = Article,
        UserDefinedIntake = Own
    }
}
