/*
 * Shows a dismissible hint on a screen. Its type comes from the arguments first, then from a
 * parent fragment or the activity that implements ITypeProvider, and otherwise defaults to
 * IntakesSchedule. The view starts hidden when the type's name is already in the local defaults'
 * list of viewed bubbles. The button hands the dismissal to the view model and hides the view at
 * once.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.InfoBubble;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.GettingStarted
{
    /// <summary>
    /// A hint on a screen that explains it to a new user, until the user taps "begrepen"; which hint follows from the screen
    /// (its <see cref="ITypeProvider"/>) or from the arguments.
    /// </summary>
    public class InfoBubbleFragment : Fragment
    {
        /// <summary>
        /// A screen that shows an info bubble, and which one.
        /// </summary>
        public interface ITypeProvider
        {
            InfoBubbleType FragmentViewType { get; }
        }

        private const string KEY_TYPE = "info_bubble_type";

        private InfoBubbleViewModel viewModel;

        public static InfoBubbleFragment NewInstance(InfoBubbleType type)
        {
            var fragment = new InfoBubbleFragment();
            fragment.Arguments = new Bundle();
            // Stored as the enum's int value; BubbleType casts it back.
            fragment.Arguments.PutInt(KEY_TYPE, (int)type);
            return fragment;
        }

        private InfoBubbleType BubbleType
        {
            get
            {
                // The ContainsKey check matters because GetInt returns 0 for a missing key, which
                // would pick that enum value instead of asking the providers.
                if (Arguments != null && Arguments.ContainsKey(KEY_TYPE))
                    return (InfoBubbleType)Arguments.GetInt(KEY_TYPE);

                if (ParentFragment is ITypeProvider parentProvider)
                    return parentProvider.FragmentViewType;

                if (Activity is ITypeProvider activityProvider)
                    return activityProvider.FragmentViewType;

                // Used when neither the arguments nor a provider gives a type.
                return InfoBubbleType.IntakesSchedule;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Resolved in OnCreateView, when ParentFragment and Activity are attached, so the
            // providers can be found.
            viewModel = new InfoBubbleViewModel(BubbleType);

            var view = inflater.Inflate(Resource.Layout.fragment_info_bubble, container, false);

            // Viewed bubbles are matched by the enum's name, so a bubble hides only when that
            // exact name is in the list.
            var hidden = LocalDefaults.Instance.ViewedInfoBubbleTypes.Contains(viewModel.BubbleType.ToString());
            view.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;

            view.FindViewById<TextView>(Resource.Id.txtInfoBubbleDescription).Text = viewModel.Description;

            var button = view.FindViewById<Button>(Resource.Id.btnInfoBubbleHide);
            button.Text = viewModel.ButtonTitle;
            button.Click += (sender, args) =>
            {
                viewModel.Hide();
                // Visibility is read from the viewed list only when the view is created, so the
                // view is hidden here directly.
                view.Visibility = ViewStates.Gone;
            };

            return view;
        }
    }
}
