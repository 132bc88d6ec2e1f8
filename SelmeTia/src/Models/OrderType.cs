namespace SelmeTia.Models
{
    // The type of a pharmacy order; not the view models' OrderStatus.OrderType.
    // CustomOrder and HubPhotoOrder are the Android app's names of Custom and Photo.
    public enum OrderType
    {
        Custom,
        Linscriptum,
        Photo,
        /// <summary>
        /// Aliases share values with Custom and Photo, so a switch cannot list both names.
        /// </summary>
        CustomOrder = Custom,
        HubPhotoOrder = Photo
    }
}
