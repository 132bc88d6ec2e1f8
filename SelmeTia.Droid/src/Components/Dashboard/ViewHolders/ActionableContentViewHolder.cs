/*
 * Binds one task of a card: a title that is hidden when empty, the text, a completed checkbox the
 * user cannot change, and an action button. The button opens its ClickURI through AppUriHandler.
 * It is hidden once the task is completed and greyed out while the task is not active.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// A task of a card (for instance a step of getting started): its text, whether it is done, and the button that does it.
    /// </summary>
    public class ActionableContentViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// One task row for DashboardCardAdapter. It carries the card content that the row binds
        /// and acts on.
        /// </summary>
        public class Content : DashboardCardAdapter.CardContent
        {
            public DashboardCardContent CardContent;

            public Content(DashboardCardAdapter.ViewTypes type, DashboardCardContent cardContent, bool hidden)
            {
                Type = type;
                CardContent = cardContent;
                Hidden = hidden;
            }
        }

        private readonly TextView _txtTitle;
        private readonly TextView _txtText;
        private readonly CheckBox _cbCompleted;
        private readonly Button _btnAction;
        private Content _content;

        public ActionableContentViewHolder(View itemView) : base(itemView)
        {
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtText = itemView.FindViewById<TextView>(Resource.Id.txtText);
            _cbCompleted = itemView.FindViewById<CheckBox>(Resource.Id.cbCompleted);
            _btnAction = itemView.FindViewById<Button>(Resource.Id.btnAction);

            // The handler reads _content when the button is clicked, so a recycled holder acts on
            // the content it was bound to last. A button without a ClickURI does nothing.
            _btnAction.Click += (sender, args) =>
            {
                var button = _content?.CardContent?.Button;
                if (button?.ClickURI != null)
                {
                    AppUriHandler.StartActivity(itemView.Context, button.ClickURI, button.Title);
                }
            };
        }

        public void OnBind(Content content)
        {
            _content = content;
            var cardContent = content?.CardContent;
            if (cardContent == null)
            {
                return;
            }

            _txtTitle.Text = cardContent.Title;
            _txtTitle.Visibility = string.IsNullOrEmpty(cardContent.Title) ? ViewStates.Gone : ViewStates.Visible;
            _txtText.Text = cardContent.Text;
            _cbCompleted.Checked = cardContent.Completed;
            // Disabled because the checkbox only shows the Completed state; the user cannot toggle
            // it here.
            _cbCompleted.Enabled = false;

            var button = cardContent.Button;
            _btnAction.Text = button?.Title;
            // Shown only when there is a button and the task is not completed. Active controls
            // whether it can be pressed.
            _btnAction.Visibility = button != null && !cardContent.Completed ? ViewStates.Visible : ViewStates.Gone;
            _btnAction.Enabled = cardContent.Active;
        }
    }
}
