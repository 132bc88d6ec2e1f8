// Stands in for Google Play services' common part (Android.Gms.Common, .Apis): the services are always available on this device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ApiUnavailable = 16;

        public ConnectionResult(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // Always success in this stub; Play services reports whether they are missing,
            // outdated or disabled on the device.
            return ConnectionResult.Success;
        }

        // The dialog that asks the user to install or update the services: none is needed when they are available.
        public Android.App.Dialog GetErrorDialog(Android.App.Activity activity, int errorCode, int requestCode)
        {
            if (errorCode == ConnectionResult.Success)
            {
                return null;
            }
            // Every other code gets a message-only dialog with no buttons, and requestCode is
            // unused; Play services returns null for codes the user cannot resolve and offers an
            // install or update action for the rest.
            var dialog = new Android.App.AlertDialog.Builder(activity)
                .SetMessage("Google Play-services zijn niet beschikbaar (" + errorCode + ").")
                .Create();
            return dialog;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public partial class Api : Java.Lang.Object
    {
        public Api(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    // Parcelable, as Play services' Status: it travels in an intent's extras.
    public partial class Statuses : Java.Lang.Object, Android.OS.IParcelable
    {
        public Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
        public bool IsSuccess => StatusCode == CommonStatusCodes.Success;

        public int DescribeContents()
        {
            return 0;
        }

        public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
        {
            dest.WriteInt(StatusCode);
        }
    }

    public static partial class CommonStatusCodes
    {
        public const int Success = 0;
        public const int Timeout = 15;
    }

    public partial interface IResult
    {
        Statuses Status { get; }
    }

    // A result that arrives later, on the main looper.
    public partial class PendingResult : Java.Lang.Object
    {
        readonly IResult _result;

        public PendingResult(IResult result)
        {
            _result = result;
        }

        public void SetResultCallback<T>(Action<T> callback) where T : class, IResult
        {
            AndroidStandIn.Host.Post(() => callback(_result as T));
        }
    }

    public partial class GoogleApiClient : Java.Lang.Object
    {
        readonly Context _context;
        readonly List<IConnectionCallbacks> _callbacks;

        GoogleApiClient(Context context, List<Api> apis, List<IConnectionCallbacks> callbacks)
        {
            _context = context;
            Apis = apis;
            _callbacks = callbacks;
        }

        public List<Api> Apis { get; }
        public bool IsConnected { get; private set; }
        internal Context Context => _context;

        public void Connect()
        {
            AndroidStandIn.Host.Post(() =>
            {
                if (IsConnected)
                {
                    return;
                }
                IsConnected = true;
                foreach (var callback in _callbacks)
                {
                    callback.OnConnected(null);
                }
            });
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public partial interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public partial interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(Android.Gms.Common.ConnectionResult result);
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly List<Api> _apis = new List<Api>();
            readonly List<IConnectionCallbacks> _callbacks = new List<IConnectionCallbacks>();
            Android.Support.V4.App.FragmentActivity _autoManage;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder AddApi(Api api)
            {
                _apis.Add(api);
                return this;
            }

            public Builder AddConnectionCallbacks(IConnectionCallbacks callbacks)
            {
                _callbacks.Add(callbacks);
                return this;
            }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
            {
                // The listener is dropped; connecting in this stub never fails, so it would never
                // be called.
                return this;
            }

            // Auto-managed clients connect at once, as they do when their activity starts.
            public Builder EnableAutoManage(Android.Support.V4.App.FragmentActivity activity, IOnConnectionFailedListener listener)
            {
                // The listener is kept nowhere and the client is never disconnected when the
                // activity stops, whereas Play services ties connecting and disconnecting to the
                // activity's start and stop.
                _autoManage = activity;
                return this;
            }

            public GoogleApiClient Build()
            {
                var client = new GoogleApiClient(_context, _apis, _callbacks);
                if (_autoManage != null)
                {
                    client.Connect();
                }
                return client;
            }
        }
    }
}
