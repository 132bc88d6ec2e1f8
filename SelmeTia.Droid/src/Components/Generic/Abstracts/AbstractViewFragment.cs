/*
 * A base fragment that implements the view, dialog and router interfaces a view model drives, and
 * leaves item rendering (UpdateView, InsertBelow, GetView and similar) to subclasses. Routed
 * results come back through one shared TaskCompletionSource. OpenUri starts an activity for a
 * result and OnActivityResult completes the task with the returned string. The medicine-moment
 * path opens a dialog fragment instead, and AddIntakeToView or UpdateIntakeView completes the task
 * with the moment id. Each new request cancels the pending one, so only one awaited result exists
 * at a time. A second channel, keyed by ResolveHint, fills an input field from the credential hint
 * picker. Dismiss and CanDismiss share a flag that separates self-triggered back presses from the
 * user's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.Credentials;
using Android.Gms.Common.Apis;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.ViewHolders;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;
using static Android.Gms.Auth.Api.Credentials.HintRequest;
using Uri = Android.Net.Uri;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract class AbstractViewFragment : DataFragment, IViewDelegate, IDialogHandler, IRouter,
        AddNewMomentDialogFragment.IOnDismissListener
    {
        /// <summary>
        /// Request code for the hint picker. OnActivityResult uses it to tell that flow apart from
        /// routed activities, which use RequestCode.
        /// </summary>
        private const int ResolveHint = 0;
        private const int RequestCode = 993;
        /// <summary>
        /// The extra under which a routed activity returns its string. The pending task completes
        /// only when an Ok result carries this extra.
        /// </summary>
        public const string KeyResultData = "keyResultData";
        private GoogleApiClient _googleApiClient;
        private AlertDialog _dialog;
        private ProgressDialog _progressDialog;
        /// <summary>
        /// The single pending result shared by OpenUri and EditMoment. It is set to null once
        /// completed or cancelled, so later completions do nothing.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;
        /// <summary>
        /// The field waiting for the hint picker. It is cleared after every ResolveHint result.
        /// </summary>
        private InputFieldViewHolder _lastHintViewHolder;

        protected abstract IBaseViewModel BaseViewModel { get; }
        public abstract void UpdateView(List<ViewItem> viewItems);
        public abstract void UpdateViewItem(ViewItem viewItem);
        public abstract void UpdateBackground(string resource);
        public abstract void InsertBelow(string identifier, ViewItem viewItem);
        public abstract void RemoveViewItem(string identifier);
        public abstract string GetStringValue(string identifier);
        public abstract Task<View> GetView(string identifier);

        // The view model the fragment showed since it was resumed, kept as long as the fragment: the core's listener
        // collections (DatabaseManager.SyncingUpdateListeners, …) hold it weakly, and after a login the container
        // hands out a new one while this one is still at work (pulling the account's data).
        private IBaseViewModel _shownViewModel;

        public override void OnResume()
        {
            base.OnResume();
            // The reference is refreshed only while the database is connected; otherwise the
            // previously held view model is kept.
            if (IsDatabaseConnected)
            {
                _shownViewModel = BaseViewModel;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Built once per fragment with only the credentials API. RequestHint hands it to the
            // hint picker.
            _googleApiClient = new GoogleApiClient
                .Builder(Context)
                .AddApi(Auth.CREDENTIALS_API)
                .Build();
        }

        public string ScreenTitle { get; set; }

        private bool _canDismiss = false;

        /// <summary>
        /// Ok is set as the activity result only for a successful dismiss.
        /// </summary>
        public void Dismiss(bool successFull = true)
        {
            if (successFull)
            {
                Activity.SetResult(Result.Ok);
            }

            // The flag is set before the back press so that CanDismiss returns true and the press
            // closes the screen instead of going to the view model.
            _canDismiss = true;
            // The back press is posted to the UI thread, so Dismiss can be called from any thread.
            Activity?.RunOnUiThread(() =>
            {
                Activity.OnBackPressed();
            });
        }

        public virtual void EndEditing()
        {
            ResourceHelper.HideKeyboard(Activity);
        }

        public void KeepScreenOn(bool enabled)
        {
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    if (enabled)
                    {
                        Activity?.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                    }
                    else
                    {
                        Activity?.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            });
        }

        /// <summary>
        /// Both permission members report Granted for every type without asking the system.
        /// </summary>
        public PermissionStatus HasPermission(PermissionType permissionType)
        {
            return PermissionStatus.Granted;
        }

        public Task<PermissionStatus> RequestPermission(PermissionType permissionType)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public virtual void RemoveViewItems(List<string> identifiers)
        {
            foreach (var id in identifiers)
            {
                RemoveViewItem(id);
            }
        }

        public void ShowDialog(string message, Action okAction = null)
        {
            // A message-only dialog: no title, and the OK button serves as the dismiss button,
            // which ShowDialog places as the negative button.
            var dialog = new DialogModel(null, message,
                new DialogButton(AppResources.DialogOk, okAction),
                null, null, true);
            ShowDialog(dialog);
        }

        public void ShowDialog(DialogModel dialog)
        {
            // The dismiss button always becomes the negative button. DoButton, when present,
            // becomes the positive button, and DialogOptions become a list inside the dialog.
            var builder = new AlertDialog.Builder(Context)
                .SetTitle(dialog.Title)
                .SetNegativeButton(dialog.DismissButton.ButtonCaption, (sender, args) =>
                {
                    dialog.DismissButton.ButtonAction?.Invoke();
                });

            if (dialog.Message != null)
            {
                builder.SetMessage(dialog.Message);
            }

            SetDialogOptions(builder, dialog.DialogOptions);

            if (dialog.DoButton.HasValue)
            {
                var doButton = dialog.DoButton.Value;
                builder.SetPositiveButton(doButton.ButtonCaption, (sender, args) =>
                {
                    doButton.ButtonAction?.Invoke();
                });
            }

            // The shown dialog is kept so that tapping an option row can close it.
            _dialog = builder.Show();
        }
        
        public void ShowProgressDialog(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The dialog is created on the UI thread and its reference kept for
                // DismissProgressDialog.
                _progressDialog = new ProgressDialog(Context);
                _progressDialog.SetMessage(message);
                _progressDialog.Show();
            });
        }

        public Task DismissProgressDialog()
        {
            // The returned task completes only after the dismiss has run on the UI thread, so an
            // awaiting caller continues once the dialog is gone.
            var completionSource = new TaskCompletionSource<bool>();
            Activity?.RunOnUiThread(() =>
            {
                _progressDialog?.Dismiss();
                _progressDialog = null;
                completionSource.SetResult(true);
            });

            return completionSource.Task;
        }

        private void SetDialogOptions(AlertDialog.Builder builder, DialogButton[] dialogDialogOptions)
        {
            if (dialogDialogOptions != null)
            {
                // Each option becomes a StyledIconText row. A tap closes the dialog first, then
                // runs the option's action.
                var items = dialogDialogOptions.Select(d => new ViewItem(ViewTypes.StyledIconText,
                    new IconText(
                        title: d.ButtonCaption,
                        titleImageId: d.ButtonImage,
                        onTap: () =>
                        {
                            _dialog?.Dismiss();
                            d.ButtonAction?.Invoke();
                        })))
                    .ToList();

                var recyclerView = new RecyclerView(Context);

                // 8 dp is converted to pixels for the list's padding on all sides.
                var padding = BitmapHelpers.dpToPx(Context, 8);
                recyclerView.SetPadding(padding, padding, padding, padding);

                recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                recyclerView.SetAdapter(new GenericRecyclerViewAdapter(items));

                builder.SetView(recyclerView);
            }
        }

        /// <summary>
        /// Paths handled by CustomUriCalled return early. Otherwise keys and values are encoded
        /// with Uri.Encode and joined. For example, {a:"1", b:"x y"} appends "?a=1&amp;b=x%20y":
        /// the first pair gets "?" and later pairs get "&amp;".
        /// </summary>
        public Task<string> OpenPath(PathOptions pathOptions, Dictionary<string, string> queryParameters = null)
        {
            var customUriCall = CustomUriCalled(pathOptions, queryParameters);
            if (customUriCall != null) return customUriCall;
            var encode = AppUri.EnumToPath(pathOptions);
            var firstParameters = false;
            if (queryParameters != null)
            {
                foreach (string queryParameterKey in queryParameters.Keys)
                {
                    encode += firstParameters ? "&" : "?";
                    firstParameters = true;
                    encode = encode + Uri.Encode(queryParameterKey) + "=" + Uri.Encode(queryParameters[queryParameterKey]);
                }
            }
            return OpenUri(encode);
        }

        public Task<string> OpenUri(string uriString)
        {
            // The earlier awaiter is cancelled rather than left waiting, because the field is
            // about to be replaced.
            _taskCompletionSource?.TrySetCanceled();
            _taskCompletionSource = new TaskCompletionSource<string>();
            AppUriHandler.StartActivityForResult(this, uriString, RequestCode);
            return _taskCompletionSource.Task;
        }

        public void OpenMaps(string query, MapsRequest request = MapsRequest.Standard)
        {
            // Only the request's parameter name is URL-encoded; the query is appended as given, so
            // callers pass it already encoded. The result task is not awaited.
            string mapsUri = "https://maps.google.com/?" +
                             System.Web.HttpUtility.UrlEncode(MapsRequestExtensions.QueryParameter(request)) + "=" + query;
            OpenUri(mapsUri);
        }

        public void OpenSettings()
        {
        }

        /// <summary>
        /// Only MedicineMoment is intercepted, opening the moment dialog with the "momentId" value.
        /// Null queryParameters give a null id. A dictionary that is passed must contain that key.
        /// </summary>
        private Task<string> CustomUriCalled(PathOptions pathOptions, Dictionary<string, string> queryParameters = null)
        {
            if (pathOptions == PathOptions.MedicineMoment)
            {
                return EditMoment(queryParameters?["momentId"]);
            }

            return null;
        }

        /// <summary>
        /// For a routed request, an Ok result carrying KeyResultData completes the task with its
        /// string, and any other outcome cancels it. Hint results return without calling base;
        /// other codes go on to base.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == RequestCode)
            {
                if (resultCode == (int)Result.Ok && data != null && data.HasExtra(KeyResultData))
                {
                    _taskCompletionSource?.TrySetResult(data.GetStringExtra(KeyResultData));
                    _taskCompletionSource = null;
                }
                else
                {
                    _taskCompletionSource?.TrySetCanceled();
                    _taskCompletionSource = null;
                }
            }

            if (requestCode == ResolveHint)
            {
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    // The picked credential is read from the well-known credential extra. Its Id
                    // is the chosen phone number or email address, which fills the field.
                    var credential = (Android.Gms.Auth.Api.Credentials.Credential)data.GetParcelableExtra("com.google.android.gms.credentials.Credential");
                    _lastHintViewHolder?.SetInput(credential.Id);
                }
                else
                {
                    // When the picker is cancelled, the field is still focused so the user can
                    // type the value by hand.
                    _lastHintViewHolder?.ForceFocus();
                }
                _lastHintViewHolder = null;
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Only the phone and email types open the hint picker; every other type just focuses the
        /// field.
        /// </summary>
        protected void RequestHint(InputFieldType type, InputFieldViewHolder viewHolder)
        {
            var builder = new Builder();

            switch (type)
            {
                case InputFieldType.Phone:
                    builder.SetPhoneNumberIdentifierSupported(true);
                    break;

                case InputFieldType.Email:
                    builder.SetEmailAddressIdentifierSupported(true);
                    break;

                case InputFieldType.Name:
                case InputFieldType.Text:
                default:
                    viewHolder.ForceFocus();
                    return;
            }

            _lastHintViewHolder = viewHolder;

            var hintRequest = builder.Build();
            var pendingIntent = Auth.CredentialsApi.GetHintPickerIntent(
                _googleApiClient, hintRequest);

            // Started through the IntentSender so the result reaches this fragment's
            // OnActivityResult under ResolveHint.
            StartIntentSenderForResult(pendingIntent.IntentSender, ResolveHint, null, 0, 0, 0, null);
        }

        /// <summary>
        /// This getter has a side effect. Unless Dismiss set the flag, every read calls DidGoBack
        /// on the view model and returns false, which blocks the back press and leaves the decision
        /// to the view model.
        /// </summary>
        public bool CanDismiss
        {
            get
            {
                if (_canDismiss)
                {
                    return true;
                }
                BaseViewModel.DidGoBack();

                return false;
            }
        }

        /// <summary>
        /// Replaces the pending task like OpenUri does. The task completes when AddIntakeToView or
        /// UpdateIntakeView receives the moment; 1337 is the target request code.
        /// </summary>
        private Task<string> EditMoment(string momentId)
        {
            _taskCompletionSource?.TrySetCanceled();
            _taskCompletionSource = new TaskCompletionSource<string>();
            var momentDialogFragment = AddNewMomentDialogFragment.NewInstance(momentId);
            momentDialogFragment.Show(FragmentManager, "addMomentDialog");
            momentDialogFragment.SetTargetFragment(this, 1337);
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Both callbacks complete the pending task with the moment id and clear it, so a second
        /// call does nothing.
        /// </summary>
        public void AddIntakeToView(Moment moment)
        {
            _taskCompletionSource?.TrySetResult(moment.Id);
            _taskCompletionSource = null;
        }

        public void UpdateIntakeView(Moment moment)
        {
            _taskCompletionSource?.TrySetResult(moment.Id);
            _taskCompletionSource = null;
        }

        /// <summary>
        /// Unlike the parameterless overload, this one does not hide the keyboard; it only runs the
        /// completion at once.
        /// </summary>
        public void EndEditing(Action completion)
        {
            completion?.Invoke();
        }

        public void ScrollTo(ScrollDirection direction)
        {
        }
    }
}
