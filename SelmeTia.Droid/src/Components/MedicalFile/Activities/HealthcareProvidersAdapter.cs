/*
 * Lists healthcare providers in a RecyclerView and raises ItemClick with the provider of the
 * tapped row. Replacing HealthcareProviders redraws the whole list. A null list is stored as an
 * empty one, so ItemCount never meets null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;

namespace SelmeTia.Droid.Components.MedicalFile.Activities
{
    /// <summary>
    /// The healthcare providers found by a search: name, and kind and city; a tap chooses one.
    /// </summary>
    public class HealthcareProvidersAdapter : RecyclerView.Adapter
    {
        private List<HealthcareProvider> _healthcareProviders = new List<HealthcareProvider>();

        public event Action<HealthcareProvider> ItemClick;

        public List<HealthcareProvider> HealthcareProviders
        {
            get => _healthcareProviders;
            set
            {
                _healthcareProviders = value ?? new List<HealthcareProvider>();
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _healthcareProviders.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_list_row, parent, false);
            var holder = new ProviderViewHolder(view);
            // The click handler is attached once per holder and looks up the position at tap time,
            // so a recycled row reports the provider it shows now. A -1 or out-of-range position
            // is ignored.
            view.Click += (sender, args) =>
            {
                var position = holder.AdapterPosition;
                if (position >= 0 && position < _healthcareProviders.Count)
                {
                    ItemClick?.Invoke(_healthcareProviders[position]);
                }
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as ProviderViewHolder)?.OnBind(_healthcareProviders[position]);
        }

        class ProviderViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtTitle;
            private readonly TextView _txtSubtitle;

            public ProviderViewHolder(View itemView) : base(itemView)
            {
                _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
                // The row layout's icon is not used for providers.
                itemView.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Gone;
            }

            public void OnBind(HealthcareProvider provider)
            {
                _txtTitle.Text = provider.Name;
                // Empty parts are left out together with their separator, e.g. a type "A", no city
                // and a code "B" give "A, B".
                _txtSubtitle.Text = string.Join(", ", new[] { provider.Type, provider.City, provider.AgbCode }.Where(s => !string.IsNullOrEmpty(s)));
            }
        }
    }
}
