/*
 * A bottom sheet dialog that only inflates the delete-all layout. It wires no listeners of its
 * own.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Fragments;

namespace SelmeTia.Droid.Components.Dashboard
{
    public class DashboardDeleteAllFragment : BottomSheetDialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
           
            // attachToRoot is false because the dialog fragment adds the returned view to its
            // dialog itself.
            return inflater.Inflate(Resource.Layout.dialog_bottom_sheet_dashboard_delete_all, container, false);
        }
    }
}
