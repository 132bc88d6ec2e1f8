namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    /// <summary>
    /// Which personal data the order form (NawFragment) asks: by e-mail only the name, for the pharmacy's own
    /// ordering also the customer number, for ordering through e-Zorg also the BSN, address, gender and delivery.
    /// </summary>
    public enum NawFragmentType
    {
        /// <summary>
        /// Stored as an int in the fragment Arguments, so reordering changes which type a restored
        /// fragment gets.
        /// </summary>
        Email,
        Eigen,
        Ezorg
    }
}
