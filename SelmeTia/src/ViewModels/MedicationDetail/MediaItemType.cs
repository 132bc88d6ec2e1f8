/*
 * Kinds of media item for medication detail; Video is an alias of Youtube.
 */
using SelmeTia.Util;

namespace SelmeTia.ViewModels.MedicationDetail
{
    public enum MediaItemType
    {
        Debug,
        General,
        MedicineCost,
        Image,
        Youtube,
        Category,
        Video = Youtube
    }
}
