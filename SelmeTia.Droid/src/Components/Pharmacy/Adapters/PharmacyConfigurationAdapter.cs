/*
 * Lists the pharmacy's configuration options, one row each, with the option's title above the
 * value stored for it in the settings dictionary under the option's ID. UpdateModel swaps both
 * collections and redraws every row. Null options or settings become empty collections, in the
 * constructor and in UpdateModel, so ItemCount and the lookups never see null.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models;

namespace SelmeTia.Droid.Components.Pharmacy.Adapters
{
    /// <summary>
    /// The settings the pharmacy asks for (its configuration options) with the value the user gave each.
    /// </summary>
    public class PharmacyConfigurationAdapter : RecyclerView.Adapter
    {
        private readonly Activity _activity;
        /// <summary>
        /// Not readonly because UpdateModel replaces both this field and _settings.
        /// </summary>
        private List<PharmacyConfigurationOption> _options;
        private Dictionary<string, string> _settings;

        public PharmacyConfigurationAdapter(Activity activity, List<PharmacyConfigurationOption> options, Dictionary<string, string> settings)
        {
            _activity = activity;
            _options = options ?? new List<PharmacyConfigurationOption>();
            _settings = settings ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Replaces both collections at once, then redraws all rows through NotifyDataSetChanged.
        /// </summary>
        public void UpdateModel(List<PharmacyConfigurationOption> options, Dictionary<string, string> settings)
        {
            _options = options ?? new List<PharmacyConfigurationOption>();
            _settings = settings ?? new Dictionary<string, string>();
            NotifyDataSetChanged();
        }

        public override int ItemCount => _options.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_list_row, parent, false);
            return new OptionViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var option = _options[position];
            // When no setting exists for the option's ID, value stays null and OnBind shows a
            // placeholder instead.
            _settings.TryGetValue(option.ID, out var value);
            (holder as OptionViewHolder)?.OnBind(option, value);
        }

        class OptionViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtTitle;
            private readonly TextView _txtSubtitle;

            public OptionViewHolder(View itemView) : base(itemView)
            {
                _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
                // The icon is hidden once, here; no bind touches it, so it stays hidden when the
                // row is recycled.
                itemView.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Gone;
            }

            public void OnBind(PharmacyConfigurationOption option, string value)
            {
                _txtTitle.Text = option.Title;
                // An empty or null value shows a placeholder that gets an extra "(verplicht)"
                // marker when the option is required; any other value is shown as it is.
                _txtSubtitle.Text = string.IsNullOrEmpty(value) ? (option.IsRequired ? "Nog niet ingevuld (verplicht)" : "Nog niet ingevuld") : value;
            }
        }
    }
}
