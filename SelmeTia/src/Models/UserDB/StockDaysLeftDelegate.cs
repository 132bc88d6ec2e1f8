namespace SelmeTia.Models.UserDB
{
    // Tells the app that a medicine's stock runs low, with the warning's title and message.
    public delegate void StockDaysLeftDelegate(UserProduct userProduct, string title, string message);
}
