/*
 * Binds a Section<PersonalSettings> to a nickname box, a prescriber line, an expiration-date box
 * and a colour spinner, and writes edits back into the section's fields. The text boxes commit
 * when they lose focus and the spinner commits on selection. Each commit that actually changes a
 * value calls NotifyChanged, which asks the hosting activity, if it implements IChangedListener,
 * to save its view model. The binding flag makes the spinner handler ignore selections made while
 * SetSectionData runs, and data given before OnCreateView is stored and bound once the views
 * exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// The personal settings of a medicine on its detail screen: nickname, prescriber, expiration date and colour.
    /// A change is written into the section and the screen (<see cref="IChangedListener"/>) saves its view model.
    /// </summary>
    public class PersonalSettingsFragment : Fragment, ISectionFragment<PersonalSettings>, IHideable
    {
        /// <summary>
        /// The screen that keeps the medicine, told to save it when a personal setting changed.
        /// </summary>
        public interface IChangedListener
        {
            /// <summary>
            /// Called after each committed change to a personal setting.
            /// </summary>
            Task SaveViewmodel();
        }

        private View rootView;
        private TextView txtTitle;
        private EditText etNickname;
        private TextView txtPrescriber;
        private EditText etExpirationDate;
        private Spinner spColor;

        private Section<PersonalSettings> sectionData;
        /// <summary>
        /// True while SetSectionData fills the views; the colour spinner's handler returns early
        /// while it is set.
        /// </summary>
        private bool binding;

        public static PersonalSettingsFragment NewInstance()
        {
            return new PersonalSettingsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.fragment_personal_settings, container, false);

            txtTitle = rootView.FindViewById<TextView>(Resource.Id.txtTitle);
            etNickname = rootView.FindViewById<EditText>(Resource.Id.etNickname);
            txtPrescriber = rootView.FindViewById<TextView>(Resource.Id.txtPrescriber);
            etExpirationDate = rootView.FindViewById<EditText>(Resource.Id.etExpirationDate);
            spColor = rootView.FindViewById<Spinner>(Resource.Id.spColor);

            etNickname.FocusChange += (sender, args) =>
            {
                // Typing alone changes nothing: the nickname is written and saved only when the
                // box loses focus holding text different from Nickname.Value.
                if (!args.HasFocus && sectionData != null && sectionData.Content.Nickname.Value != etNickname.Text)
                {
                    sectionData.Content.Nickname.Value = etNickname.Text;
                    NotifyChanged();
                }
            };

            etExpirationDate.FocusChange += (sender, args) =>
            {
                // Same focus-loss commit as the nickname, for the expiration date text as typed.
                if (!args.HasFocus && sectionData != null && sectionData.Content.ExpirationDate.Value != etExpirationDate.Text)
                {
                    sectionData.Content.ExpirationDate.Value = etExpirationDate.Text;
                    NotifyChanged();
                }
            };

            spColor.ItemSelected += (sender, args) =>
            {
                var colors = sectionData?.Content.Colors?.AllColors;
                // Ignores selections made while binding, selections when there is no colour list,
                // and positions outside the list; with three colours only positions 0 to 2 are
                // accepted.
                if (binding || colors == null || args.Position < 0 || args.Position >= colors.Length)
                    return;

                if (sectionData.Content.Colors.SelectedColor != colors[args.Position])
                {
                    sectionData.Content.Colors.SelectedColor = colors[args.Position];
                    NotifyChanged();
                }
            };

            if (sectionData != null)
            {
                SetSectionData(sectionData);
            }
            else
            {
                rootView.Visibility = ViewStates.Gone;
            }

            return rootView;
        }

        public void SetSectionData(Section<PersonalSettings> sectionData)
        {
            this.sectionData = sectionData;

            if (rootView == null)
                return;

            // Set before the spinner's adapter and selection change, so the spinner handler
            // returns early while this method runs; it is cleared at the end.
            binding = true;

            rootView.Visibility = ViewStates.Visible;
            txtTitle.Text = sectionData.Title;

            var settings = sectionData.Content;
            etNickname.Hint = settings.Nickname?.Placeholder ?? settings.Nickname?.Title;
            etNickname.Text = settings.Nickname?.Value;
            // A missing prescriber title falls back to "Voorschrijver", and a missing value leaves
            // the text after the colon empty.
            txtPrescriber.Text = (settings.Prescriber?.Title ?? "Voorschrijver") + ": " + settings.Prescriber?.Value;
            etExpirationDate.Hint = settings.ExpirationDate?.Placeholder ?? settings.ExpirationDate?.Title;
            etExpirationDate.Text = settings.ExpirationDate?.Value;

            // Without colours the spinner gets an empty adapter.
            var colors = settings.Colors?.AllColors ?? new string[0];
            spColor.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, colors.ToList());
            // IndexOf gives -1 when the selected colour is null or not in the list, and then no
            // selection is made here.
            var selected = Array.IndexOf(colors, settings.Colors?.SelectedColor);
            if (selected >= 0)
            {
                spColor.SetSelection(selected);
            }

            binding = false;
        }

        public void Hide()
        {
            if (rootView != null)
            {
                rootView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The cast makes this a no-op in an activity that does not implement IChangedListener. The
        /// returned task is discarded, so the fragment does not wait for the save.
        /// </summary>
        private void NotifyChanged()
        {
            (Activity as IChangedListener)?.SaveViewmodel();
        }
    }
}
