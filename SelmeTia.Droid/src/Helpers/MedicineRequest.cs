namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// The request codes with which the ways of adding a medicine answer a fragment's OnActivityResult
    /// (see AddMedicineHelper): found in the medicine database, or added through the scanner.
    /// </summary>
    public enum MedicineRequest
    {
        /// <summary>
        /// Values are taken from AddMedicineHelper's request codes. They have to stay distinct
        /// there, or OnActivityResult cannot tell the two ways apart.
        /// </summary>
        FromSearch = AddMedicineHelper.SearchRequest,
        Add = AddMedicineHelper.ScanRequest
    }
}
