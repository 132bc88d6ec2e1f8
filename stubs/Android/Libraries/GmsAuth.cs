// Stands in for Google Play services' sign-in hints and SMS retriever (Android.Gms.Auth.Api.*): the hint picker is another
// app the device answers; a retrieved text is broadcast as the real retriever does, when the device "receives" it.
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.Auth.Api
{
    public static partial class Auth
    {
        public static readonly Android.Gms.Common.Apis.Api CREDENTIALS_API = new Android.Gms.Common.Apis.Api("Auth.CREDENTIALS_API");
        public static readonly Android.Gms.Auth.Api.Credentials.ICredentialsApi CredentialsApi = new Android.Gms.Auth.Api.Credentials.CredentialsApi();
    }
}

namespace Android.Gms.Auth.Api.Credentials
{
    public partial class Credential : Java.Lang.Object
    {
        public Credential(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public partial class HintRequest : Java.Lang.Object
    {
        public bool PhoneNumberIdentifierSupported { get; private set; }
        public bool EmailAddressIdentifierSupported { get; private set; }

        public partial class Builder : Java.Lang.Object
        {
            readonly HintRequest _request = new HintRequest();

            public Builder SetPhoneNumberIdentifierSupported(bool supported)
            {
                _request.PhoneNumberIdentifierSupported = supported;
                return this;
            }

            public Builder SetEmailAddressIdentifierSupported(bool supported)
            {
                _request.EmailAddressIdentifierSupported = supported;
                return this;
            }

            /// <summary>
            /// Build hands back the builder's own request, so later setter calls on the same
            /// builder change a request already built; Play services builds a separate object.
            /// </summary>
            public HintRequest Build()
            {
                return _request;
            }
        }
    }

    public partial interface ICredentialsApi
    {
        PendingIntent GetHintPickerIntent(GoogleApiClient client, HintRequest request);
    }

    partial class CredentialsApi : Java.Lang.Object, ICredentialsApi
    {
        public const string ActionHintPicker = "com.google.android.gms.auth.api.credentials.HINT_PICKER";

        // The picker is an activity of Play services: an intent to another app, answered by the device.
        public PendingIntent GetHintPickerIntent(GoogleApiClient client, HintRequest request)
        {
            var intent = new Intent(ActionHintPicker);
            intent.PutExtra("phone", request.PhoneNumberIdentifierSupported);
            intent.PutExtra("email", request.EmailAddressIdentifierSupported);
            return PendingIntent.GetActivity(client.Context, 0, intent, 0);
        }
    }
}

namespace Android.Gms.Auth.Api.Phone
{
    public static partial class SmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";

        internal static Context Listening;
        internal static DateTime ListeningUntil;

        public static SmsRetrieverClient GetClient(Context context)
        {
            return new SmsRetrieverClient(context);
        }
    }

    public partial class SmsRetrieverClient : Java.Lang.Object
    {
        readonly Context _context;

        internal SmsRetrieverClient(Context context)
        {
            _context = context;
        }

        // The retriever listens for one text for five minutes.
        public Android.Gms.Tasks.Task StartSmsRetriever()
        {
            // Only one listening context is kept in static fields, so a second start, from any
            // client, replaces the first and restarts the five minutes.
            SmsRetriever.Listening = _context.ApplicationContext ?? _context;
            SmsRetriever.ListeningUntil = DateTime.UtcNow.AddMinutes(5);
            return Android.Gms.Tasks.Task.FromResult(null);
        }
    }
}
