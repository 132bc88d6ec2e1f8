/*
 * Shows one switch row per pharmacy service. The switch state comes from the enabled-services
 * dictionary, and flips made by the user are reported by position through the Toggled event. The
 * adapter never writes the dictionary itself, so a Toggled listener gets only the position and
 * must update the state on its own.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models;

namespace SelmeTia.Droid.Components.Pharmacy.Adapters
{
    /// <summary>
    /// The services of the pharmacy, each with a switch that turns it on or off (services that are always on cannot be switched).
    /// </summary>
    public class PharmacyServicesAdapter : RecyclerView.Adapter
    {
        private readonly Activity _activity;
        private readonly List<PharmacyService> _services;
        /// <summary>
        /// Keyed by service ID; a missing key means the service's OnByDefault decides.
        /// </summary>
        private readonly Dictionary<string, bool> _enabledServices;

        /// <summary>
        /// The user switched the service at the position.
        /// </summary>
        public event EventHandler<int> Toggled;

        public PharmacyServicesAdapter(Activity activity, List<PharmacyService> services, Dictionary<string, bool> enabledServices)
        {
            _activity = activity;
            _services = services ?? new List<PharmacyService>();
            _enabledServices = enabledServices ?? new Dictionary<string, bool>();
        }

        public override int ItemCount => _services.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_toggle_row, parent, false);
            // Each holder gets a callback that raises Toggled with this adapter as sender.
            return new ServiceViewHolder(view, position => Toggled?.Invoke(this, position));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var service = _services[position];
            // AlwaysOn wins outright, so even a stored false shows as on. Otherwise the stored
            // value is used, and failing that OnByDefault.
            var enabled = service.AlwaysOn || (_enabledServices.TryGetValue(service.ID, out var on) ? on : service.OnByDefault);
            (holder as ServiceViewHolder)?.OnBind(service, enabled);
        }

        class ServiceViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtTitle;
            private readonly TextView _txtSubtitle;
            private readonly Switch _swToggle;
            /// <summary>
            /// Setting Checked in OnBind raises CheckedChange; this flag keeps a bind of a recycled
            /// row from being reported as a user toggle.
            /// </summary>
            private bool _binding;

            public ServiceViewHolder(View itemView, Action<int> toggled) : base(itemView)
            {
                _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
                _swToggle = itemView.FindViewById<Switch>(Resource.Id.swToggle);
                _swToggle.CheckedChange += (sender, args) =>
                {
                    // A position of -1 (row being removed or data refreshing) is ignored.
                    if (!_binding && AdapterPosition >= 0)
                    {
                        toggled(AdapterPosition);
                    }
                };
            }

            public void OnBind(PharmacyService service, bool enabled)
            {
                _binding = true;
                _txtTitle.Text = service.Title;
                _txtSubtitle.Visibility = ViewStates.Gone;
                _swToggle.Checked = enabled;
                // An AlwaysOn service shows a checked switch that the user cannot flip.
                _swToggle.Enabled = !service.AlwaysOn;
                _binding = false;
            }
        }
    }
}
