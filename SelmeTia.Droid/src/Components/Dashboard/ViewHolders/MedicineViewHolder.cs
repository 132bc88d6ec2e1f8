using System;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Views;
using SelmeTia.Models.UserDB;
using static SelmeTia.Models.UserDB.DashboardCardContentMedicine;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// A medicine of an intake: its name and whether it was taken, skipped or is still open; a tap marks it taken or not taken,
    /// a long tap removes it (where the list allows).
    /// </summary>
    public class MedicineViewHolder : RecyclerView.ViewHolder
    {
        public class Content : DashboardCardAdapter.CardContent
        {
            public DashboardCardContentMedicine Medicine;

            public Content(DashboardCardAdapter.ViewTypes type, DashboardCardContentMedicine medicine, bool hidden)
            {
                Type = type;
                Medicine = medicine;
                Hidden = hidden;
            }
        }

        private readonly AppCompatActivity _activity;
        private readonly Action<int> _updateHeader;
        private readonly EventHandler<int> _removeItem;
        private readonly Action _medicineToggled;

        private readonly TextView _txtTitle;
        private readonly TextView _txtSubtitle;
        private readonly MedicineIntakeStateButton _btnTakenState;

        private DashboardCardContentMedicine _medicine;

        public MedicineViewHolder(AppCompatActivity activity, View itemView, Action<int> updateHeader, EventHandler<int> removeItem, Action medicineToggled) : base(itemView)
        {
            _activity = activity;
            _updateHeader = updateHeader;
            _removeItem = removeItem;
            _medicineToggled = medicineToggled;

            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
            _btnTakenState = itemView.FindViewById<MedicineIntakeStateButton>(Resource.Id.btnTakenState);

            itemView.Click += (sender, args) => ToggleTaken();
            _btnTakenState.Click += (sender, args) => ToggleTaken();

            if (_removeItem != null)
            {
                // Long tap is wired only when removal is allowed; the position is read at tap time
                // since the holder moves through the list.
                itemView.LongClick += (sender, args) => _removeItem(this, AdapterPosition);
            }
        }

        public void OnBind(Content content)
        {
            if (content != null)
            {
                OnBind(content.Medicine);
            }
        }

        public void OnBind(DashboardCardContentMedicine medicine)
        {
            _medicine = medicine;
            if (medicine == null)
            {
                return;
            }

            _txtTitle.Text = medicine.Title;
            _txtSubtitle.Text = medicine.Subtitle;
            _txtSubtitle.Visibility = string.IsNullOrEmpty(medicine.Subtitle) ? ViewStates.Gone : ViewStates.Visible;
            _btnTakenState.State = StateOf(medicine);
            _btnTakenState.Enabled = medicine.CanChangeTaken;
        }

        /// <summary>
        /// The state the button draws: a skipped medicine (not taken) as canceled.
        /// </summary>
        private static MedicineTakenState StateOf(DashboardCardContentMedicine medicine)
        {
            var product = medicine.IntakeHistoryProduct;
            // With a history product, Taken wins over NotTaken and neither gives Default; without
            // one, the stored TakenState is used.
            var state = product == null ? medicine.TakenState : product.Taken ? MedicineTakenState.Taken : product.NotTaken ? MedicineTakenState.NotTaken : MedicineTakenState.Default;
            // NotTaken is drawn as Canceled, so a skipped medicine shows a canceled button.
            return state == MedicineTakenState.NotTaken ? MedicineTakenState.Canceled : state;
        }

        private async void ToggleTaken()
        {
            var medicine = _medicine;
            var product = medicine?.IntakeHistoryProduct;
            // Nothing can be changed here; the row is rebound so it shows the stored state again.
            if (medicine == null || product == null || !medicine.CanChangeTaken)
            {
                OnBind(medicine);
                return;
            }

            // The tap flips Taken; TakenState then becomes Taken or Default, never NotTaken.
            var taken = !product.Taken;
            // The position is captured before the await, since the holder may be rebound or moved
            // while saving.
            var position = AdapterPosition;
            try
            {
                await product.SetTaken(taken, StockLeft);
                medicine.TakenState = taken ? DashboardCardContentMedicine.MedicineTakenState.Taken : DashboardCardContentMedicine.MedicineTakenState.Default;
            }
            catch (Exception e)
            {
                // On failure TakenState stays as it was, yet the row and header are still
                // refreshed below.
                CrashReporting.Instance.Report(_activity, e);
            }

            // Row rebinding, the header refresh and the toggled callback are posted to the UI
            // thread.
            _activity.RunOnUiThread(() =>
            {
                OnBind(medicine);
                _updateHeader?.Invoke(position);
                _medicineToggled?.Invoke();
            });
        }

        /// <summary>
        /// SetTaken calls this to report low stock; it hands the app's MedApplication to
        /// StockHelper.
        /// </summary>
        private void StockLeft(UserProduct userProduct, string title, string message)
        {
            StockHelper.StockLeft(_activity.Application as MedApplication, userProduct, title, message);
        }
    }
}
