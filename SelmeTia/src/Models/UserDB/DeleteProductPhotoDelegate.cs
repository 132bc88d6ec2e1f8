namespace SelmeTia.Models.UserDB
{
    // Lets the platform remove a product photo's file before the photo is deleted.
    public delegate void DeleteProductPhotoDelegate(ProductPhoto photo);
}
