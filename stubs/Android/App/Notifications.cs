// Stands in for Android's notifications: Notification, its builders (framework and NotificationCompat), channels and NotificationManager(Compat), keeping what is posted in Host.Notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        Insistent = 4,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32,
        ForegroundService = 64,
        HighPriority = 128,
        LocalOnly = 256,
        GroupSummary = 512,
    }

    /// <summary>A built notification: what the phone would show.</summary>
    public partial class Notification : Java.Lang.Object
    {
        public const string CategoryAlarm = "alarm";
        public const string CategoryCall = "call";
        public const string CategoryEmail = "email";
        public const string CategoryError = "err";
        public const string CategoryEvent = "event";
        public const string CategoryMessage = "msg";
        public const string CategoryProgress = "progress";
        public const string CategoryPromo = "promo";
        public const string CategoryRecommendation = "recommendation";
        public const string CategoryReminder = "reminder";
        public const string CategoryService = "service";
        public const string CategoryStatus = "status";
        public const string CategorySystem = "sys";
        public const string CategoryTransport = "transport";

        public Notification()
        {
        }

        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string SubText { get; internal set; }
        public string BigText { get; internal set; }
        public string BigContentTitle { get; internal set; }
        public string SummaryText { get; internal set; }
        public List<string> Lines { get; } = new List<string>();
        public string Ticker { get; internal set; }
        public string Category { get; internal set; }
        public string Group { get; internal set; }
        public int Priority { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Android.Graphics.Bitmap LargeIcon { get; internal set; }
        public int Color { get; internal set; }
        public int Number { get; internal set; }
        public NotificationVisibility Visibility { get; internal set; }
        public NotificationDefaults Defaults { get; internal set; }
        public NotificationFlags Flags { get; set; }
        public Android.Net.Uri Sound { get; internal set; }
        public long[] Vibrate { get; internal set; }
        public long When { get; internal set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
        public PendingIntent FullScreenIntent { get; internal set; }
        public List<NotificationAction> Actions { get; } = new List<NotificationAction>();
        public Android.Widget.RemoteViews ContentView { get; internal set; }
        public int ProgressMax { get; internal set; }
        public int Progress { get; internal set; }

        public bool AutoCancel => (Flags & NotificationFlags.AutoCancel) != 0;

        public bool Ongoing => (Flags & NotificationFlags.OngoingEvent) != 0;

        public override string ToString()
        {
            return "Notification(channel=" + ChannelId + " title=" + Title + " text=" + Text + ")";
        }

        /// <summary>The framework builder (Notification.Builder).</summary>
        public partial class Builder : Java.Lang.Object
        {
            readonly NotificationBuild build;

            public Builder(Context context)
            {
                build = new NotificationBuild(null);
            }

            public Builder(Context context, string channelId)
            {
                build = new NotificationBuild(channelId);
            }

            public Builder SetContentTitle(string title) { build.N.Title = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence title) { build.N.Title = title?.ToString(); return this; }
            public Builder SetContentText(string text) { build.N.Text = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) { build.N.Text = text?.ToString(); return this; }
            public Builder SetSubText(string text) { build.N.SubText = text; return this; }
            public Builder SetTicker(string text) { build.N.Ticker = text; return this; }
            public Builder SetSmallIcon(int icon) { build.N.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { build.N.LargeIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { build.N.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { build.N.DeleteIntent = intent; return this; }
            /// <summary>
            /// highPriority is ignored here, whereas Android's builder sets the HighPriority flag
            /// from it.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { build.N.FullScreenIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { build.Flag(NotificationFlags.AutoCancel, autoCancel); return this; }
            public Builder SetOngoing(bool ongoing) { build.Flag(NotificationFlags.OngoingEvent, ongoing); return this; }
            public Builder SetOnlyAlertOnce(bool once) { build.Flag(NotificationFlags.OnlyAlertOnce, once); return this; }
            public Builder SetPriority(int priority) { build.N.Priority = priority; return this; }
            public Builder SetCategory(string category) { build.N.Category = category; return this; }
            public Builder SetColor(int color) { build.N.Color = color; return this; }
            public Builder SetNumber(int number) { build.N.Number = number; return this; }
            public Builder SetGroup(string group) { build.N.Group = group; return this; }
            public Builder SetVisibility([GeneratedEnum] NotificationVisibility visibility) { build.N.Visibility = visibility; return this; }
            public Builder SetDefaults([GeneratedEnum] NotificationDefaults defaults) { build.N.Defaults = defaults; return this; }
            public Builder SetSound(Android.Net.Uri sound) { build.N.Sound = sound; return this; }
            public Builder SetVibrate(long[] pattern) { build.N.Vibrate = pattern; return this; }
            public Builder SetWhen(long when) { build.N.When = when; return this; }
            /// <summary>
            /// Does nothing in this stub: the built notification keeps no trace of the choice,
            /// which Android's builder records.
            /// </summary>
            public Builder SetShowWhen(bool show) { return this; }
            public Builder SetChannelId(string channelId) { build.N.ChannelId = channelId; return this; }
            /// <summary>
            /// The indeterminate argument is dropped here, whereas Android keeps it with the
            /// notification's progress.
            /// </summary>
            public Builder SetProgress(int max, int progress, bool indeterminate) { build.N.ProgressMax = max; build.N.Progress = progress; return this; }
            /// <summary>
            /// The style's values are copied into the notification at this call, so anything set on
            /// the style afterwards is lost. Android's builder keeps the style and reads it when
            /// Build runs.
            /// </summary>
            public Builder SetStyle(Style style) { style?.ApplyTo(build.N); return this; }
            public Builder AddAction(int icon, string title, PendingIntent intent) { build.N.Actions.Add(new NotificationAction(icon, title, intent)); return this; }
            public Builder AddAction(int icon, Java.Lang.ICharSequence title, PendingIntent intent) { return AddAction(icon, title?.ToString(), intent); }
            public Notification Build() => build.Build();
        }

        public abstract partial class Style : Java.Lang.Object
        {
            internal abstract void ApplyTo(Notification notification);
        }

        public partial class BigTextStyle : Style
        {
            string bigText;
            string title;
            string summary;

            public BigTextStyle()
            {
            }

            public BigTextStyle BigText(string text) { bigText = text; return this; }
            public BigTextStyle BigText(Java.Lang.ICharSequence text) { bigText = text?.ToString(); return this; }
            public BigTextStyle SetBigContentTitle(string text) { title = text; return this; }
            public BigTextStyle SetSummaryText(string text) { summary = text; return this; }

            internal override void ApplyTo(Notification notification)
            {
                notification.BigText = bigText;
                notification.BigContentTitle = title;
                notification.SummaryText = summary;
            }
        }
    }

    /// <summary>An action button of a notification.</summary>
    public partial class NotificationAction
    {
        public NotificationAction(int icon, string title, PendingIntent intent)
        {
            Icon = icon;
            Title = title;
            Intent = intent;
        }

        public int Icon { get; }

        public string Title { get; }

        public PendingIntent Intent { get; }

        public override string ToString()
        {
            return Title;
        }
    }

    public partial class NotificationChannel : Java.Lang.Object
    {
        long[] vibrationPattern;
        bool lights;
        bool vibration;

        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public NotificationChannel(string id, Java.Lang.ICharSequence name, [GeneratedEnum] NotificationImportance importance) : this(id, name?.ToString(), importance)
        {
        }

        public string Id { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public NotificationImportance Importance { get; set; }

        public int LightColor { get; set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        public Android.Net.Uri Sound { get; private set; }

        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public bool BypassDnd { get; private set; }

        public bool ShowBadge { get; private set; } = true;

        public void EnableLights(bool lights) => this.lights = lights;

        public bool ShouldShowLights() => lights;

        public void EnableVibration(bool vibration) => this.vibration = vibration;

        public bool ShouldVibrate() => vibration;

        public void SetVibrationPattern(long[] vibrationPattern)
        {
            this.vibrationPattern = vibrationPattern;
            vibration = vibrationPattern != null && vibrationPattern.Length > 0;
        }

        public long[] GetVibrationPattern() => vibrationPattern;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }

        public void SetBypassDnd(bool bypassDnd) => BypassDnd = bypassDnd;

        public void SetShowBadge(bool showBadge) => ShowBadge = showBadge;

        public bool CanBypassDnd() => BypassDnd;

        public bool CanShowBadge() => ShowBadge;
    }

    /// <summary>Posts and cancels notifications (Host.Notifications) and keeps the channels (Host.NotificationChannels).</summary>
    public partial class NotificationManager : Java.Lang.Object
    {
        public const string ActionNotificationPolicyAccessGrantedChanged = "android.app.action.NOTIFICATION_POLICY_ACCESS_GRANTED_CHANGED";

        /// <summary>Whether the user lets the app post notifications (the device may switch it off).</summary>
        public static bool Enabled { get; set; } = true;

        public void Notify(int id, Notification notification)
        {
            Post(null, id, notification, false);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            Post(tag, id, notification, false);
        }

        public void Cancel(int id)
        {
            Remove(null, id);
        }

        public void Cancel(string tag, int id)
        {
            Remove(tag, id);
        }

        public void CancelAll()
        {
            lock (Host.Notifications)
            {
                Host.Notifications.RemoveAll(n => !n.Foreground);
            }
        }

        public bool AreNotificationsEnabled() => Enabled;

        public NotificationImportance Importance => Enabled ? NotificationImportance.Default : NotificationImportance.None;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Host.NotificationChannels)
            {
                NotificationChannel existing;
                if (Host.NotificationChannels.TryGetValue(channel.Id, out existing))
                {
                    // as Android: an existing channel keeps the user's settings; only name and description change
                    existing.Name = channel.Name;
                    // The importance and group of an existing channel never change here. Android
                    // lowers the importance when the new one is lower and the user has not altered
                    // the channel, and sets a group when none was set.
                    existing.Description = channel.Description ?? existing.Description;
                    return;
                }
                // The caller's own channel object is stored, so later changes the caller makes to
                // it show up through GetNotificationChannel. Android hands back separate copies
                // from the system.
                Host.NotificationChannels[channel.Id] = channel;
            }
        }

        public void CreateNotificationChannels(IList<NotificationChannel> channels)
        {
            foreach (NotificationChannel channel in channels)
            {
                CreateNotificationChannel(channel);
            }
        }

        public void DeleteNotificationChannel(string channelId)
        {
            lock (Host.NotificationChannels)
            {
                // Notifications already posted on the channel stay in Host.Notifications here,
                // whereas Android cancels them when their channel is deleted.
                Host.NotificationChannels.Remove(channelId);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Host.NotificationChannels)
            {
                NotificationChannel channel;
                return channelId != null && Host.NotificationChannels.TryGetValue(channelId, out channel) ? channel : null;
            }
        }

        public IList<NotificationChannel> NotificationChannels
        {
            get
            {
                lock (Host.NotificationChannels)
                {
                    return Host.NotificationChannels.Values.ToList();
                }
            }
        }

        internal static void Post(string tag, int id, Notification notification, bool foreground)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }
            if (!Enabled && !foreground)
            {
                return;
            }
            lock (Host.Notifications)
            {
                int index = Host.Notifications.FindIndex(n => n.Id == id && n.Tag == tag);
                var posted = new PostedNotification(tag, id, notification, foreground);
                if (index >= 0)
                {
                    Host.Notifications[index] = posted;
                }
                else
                {
                    Host.Notifications.Add(posted);
                }
            }
            // the phone nobody looks at is locked: a full-screen notification (an alarm, a call) starts its activity
            PendingIntent fullScreen = notification.FullScreenIntent;
            if (fullScreen != null && !fullScreen.IsCanceled)
            {
                Host.Post(() => fullScreen.Send());
            }
        }

        internal static void Remove(string tag, int id)
        {
            lock (Host.Notifications)
            {
                Host.Notifications.RemoveAll(n => n.Id == id && n.Tag == tag);
            }
        }
    }
}

namespace Android.Support.V4.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public const string CategoryAlarm = Android.App.Notification.CategoryAlarm;
        public const string CategoryCall = Android.App.Notification.CategoryCall;
        public const string CategoryEmail = Android.App.Notification.CategoryEmail;
        public const string CategoryError = Android.App.Notification.CategoryError;
        public const string CategoryEvent = Android.App.Notification.CategoryEvent;
        public const string CategoryMessage = Android.App.Notification.CategoryMessage;
        public const string CategoryProgress = Android.App.Notification.CategoryProgress;
        public const string CategoryPromo = Android.App.Notification.CategoryPromo;
        public const string CategoryRecommendation = Android.App.Notification.CategoryRecommendation;
        public const string CategoryReminder = Android.App.Notification.CategoryReminder;
        public const string CategoryService = Android.App.Notification.CategoryService;
        public const string CategoryStatus = Android.App.Notification.CategoryStatus;
        public const int PriorityMin = -2;
        public const int PriorityLow = -1;
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;
        public const int VisibilityPublic = 1;
        public const int VisibilityPrivate = 0;
        public const int VisibilitySecret = -1;
        public const int DefaultAll = -1;
        public const int DefaultSound = 1;
        public const int DefaultVibrate = 2;
        public const int DefaultLights = 4;

        public partial class Builder : Java.Lang.Object
        {
            readonly NotificationBuild build;

            public Builder(Context context)
            {
                build = new NotificationBuild(null);
            }

            public Builder(Context context, string channelId)
            {
                build = new NotificationBuild(channelId);
            }

            public Builder SetContentTitle(string title) { build.N.Title = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence title) { build.N.Title = title?.ToString(); return this; }
            public Builder SetContentText(string text) { build.N.Text = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) { build.N.Text = text?.ToString(); return this; }
            public Builder SetSubText(string text) { build.N.SubText = text; return this; }
            public Builder SetTicker(string text) { build.N.Ticker = text; return this; }
            public Builder SetSmallIcon(int icon) { build.N.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { build.N.LargeIcon = icon; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { build.N.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(Android.App.PendingIntent intent) { build.N.DeleteIntent = intent; return this; }
            public Builder SetFullScreenIntent(Android.App.PendingIntent intent, bool highPriority) { build.N.FullScreenIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { build.Flag(Android.App.NotificationFlags.AutoCancel, autoCancel); return this; }
            public Builder SetOngoing(bool ongoing) { build.Flag(Android.App.NotificationFlags.OngoingEvent, ongoing); return this; }
            public Builder SetOnlyAlertOnce(bool once) { build.Flag(Android.App.NotificationFlags.OnlyAlertOnce, once); return this; }
            public Builder SetPriority(int priority) { build.N.Priority = priority; return this; }
            public Builder SetCategory(string category) { build.N.Category = category; return this; }
            public Builder SetColor(int color) { build.N.Color = color; return this; }
            public Builder SetNumber(int number) { build.N.Number = number; return this; }
            public Builder SetGroup(string group) { build.N.Group = group; return this; }
            public Builder SetGroupSummary(bool summary) { build.Flag(Android.App.NotificationFlags.GroupSummary, summary); return this; }
            public Builder SetVisibility(int visibility) { build.N.Visibility = (Android.App.NotificationVisibility)visibility; return this; }
            public Builder SetDefaults(int defaults) { build.N.Defaults = (Android.App.NotificationDefaults)defaults; return this; }
            public Builder SetSound(Android.Net.Uri sound) { build.N.Sound = sound; return this; }
            /// <summary>
            /// streamType is ignored here; Android's compat builder records it as the audio stream
            /// type.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound, int streamType) { build.N.Sound = sound; return this; }
            public Builder SetVibrate(long[] pattern) { build.N.Vibrate = pattern; return this; }
            /// <summary>
            /// Does nothing in this stub. Android stores the colour and the on and off times and
            /// sets the ShowLights flag.
            /// </summary>
            public Builder SetLights(int argb, int onMs, int offMs) { return this; }
            public Builder SetWhen(long when) { build.N.When = when; return this; }
            public Builder SetShowWhen(bool show) { return this; }
            public Builder SetChannelId(string channelId) { build.N.ChannelId = channelId; return this; }
            public Builder SetProgress(int max, int progress, bool indeterminate) { build.N.ProgressMax = max; build.N.Progress = progress; return this; }
            public Builder SetCustomContentView(Android.Widget.RemoteViews contentView) { build.N.ContentView = contentView; return this; }
            public Builder SetContent(Android.Widget.RemoteViews contentView) { build.N.ContentView = contentView; return this; }
            /// <summary>
            /// As with the framework builder, the style is applied at once, not at Build, so values
            /// set on it after this call never reach the notification.
            /// </summary>
            public Builder SetStyle(Style style) { style?.ApplyTo(build.N); return this; }
            public Builder AddAction(int icon, string title, Android.App.PendingIntent intent) { build.N.Actions.Add(new Android.App.NotificationAction(icon, title, intent)); return this; }
            public Builder AddAction(int icon, Java.Lang.ICharSequence title, Android.App.PendingIntent intent) { return AddAction(icon, title?.ToString(), intent); }
            public Builder AddAction(Action action) { build.N.Actions.Add(new Android.App.NotificationAction(action.Icon, action.Title, action.ActionIntent)); return this; }
            public Android.App.Notification Build() => build.Build();
        }

        public partial class Action : Java.Lang.Object
        {
            public Action(int icon, string title, Android.App.PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public Action(int icon, Java.Lang.ICharSequence title, Android.App.PendingIntent intent) : this(icon, title?.ToString(), intent)
            {
            }

            public int Icon { get; }

            public string Title { get; }

            public Android.App.PendingIntent ActionIntent { get; }

            public partial class Builder : Java.Lang.Object
            {
                readonly int icon;
                readonly string title;
                readonly Android.App.PendingIntent intent;

                public Builder(int icon, string title, Android.App.PendingIntent intent)
                {
                    this.icon = icon;
                    this.title = title;
                    this.intent = intent;
                }

                public Builder(int icon, Java.Lang.ICharSequence title, Android.App.PendingIntent intent) : this(icon, title?.ToString(), intent)
                {
                }

                public Action Build() => new Action(icon, title, intent);
            }
        }

        public abstract partial class Style : Java.Lang.Object
        {
            internal abstract void ApplyTo(Android.App.Notification notification);
        }

        public partial class BigTextStyle : Style
        {
            string bigText;
            string title;
            string summary;

            public BigTextStyle()
            {
            }

            public BigTextStyle(Builder builder)
            {
                // The style is applied to the builder here, while its text, title and summary are
                // still empty. Calls such as new BigTextStyle(builder).BigText(text) therefore
                // leave the notification without them, unlike Android, where the builder reads the
                // style when building.
                builder.SetStyle(this);
            }

            public BigTextStyle BigText(string text) { bigText = text; return this; }
            public BigTextStyle BigText(Java.Lang.ICharSequence text) { bigText = text?.ToString(); return this; }
            public BigTextStyle SetBigContentTitle(string text) { title = text; return this; }
            public BigTextStyle SetSummaryText(string text) { summary = text; return this; }

            internal override void ApplyTo(Android.App.Notification notification)
            {
                notification.BigText = bigText;
                notification.BigContentTitle = title;
                notification.SummaryText = summary;
            }
        }

        public partial class InboxStyle : Style
        {
            readonly List<string> lines = new List<string>();
            string title;
            string summary;

            public InboxStyle()
            {
            }

            public InboxStyle AddLine(string line) { lines.Add(line); return this; }
            public InboxStyle AddLine(Java.Lang.ICharSequence line) { lines.Add(line?.ToString()); return this; }
            public InboxStyle SetBigContentTitle(string text) { title = text; return this; }
            public InboxStyle SetSummaryText(string text) { summary = text; return this; }

            internal override void ApplyTo(Android.App.Notification notification)
            {
                notification.Lines.Clear();
                notification.Lines.AddRange(lines);
                notification.BigContentTitle = title;
                notification.SummaryText = summary;
            }
        }

        public partial class DecoratedCustomViewStyle : Style
        {
            public DecoratedCustomViewStyle()
            {
            }

            /// <summary>
            /// Applying this style changes nothing on the notification here. Android draws the
            /// standard notification frame around the custom content view.
            /// </summary>
            internal override void ApplyTo(Android.App.Notification notification)
            {
            }
        }
    }

    public sealed partial class NotificationManagerCompat : Java.Lang.Object
    {
        public const int ImportanceNone = 0;
        public const int ImportanceMin = 1;
        public const int ImportanceLow = 2;
        public const int ImportanceDefault = 3;
        public const int ImportanceHigh = 4;
        public const int ImportanceMax = 5;

        readonly Android.App.NotificationManager manager = new Android.App.NotificationManager();

        NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Android.App.Notification notification) => manager.Notify(id, notification);

        public void Notify(string tag, int id, Android.App.Notification notification) => manager.Notify(tag, id, notification);

        public void Cancel(int id) => manager.Cancel(id);

        public void Cancel(string tag, int id) => manager.Cancel(tag, id);

        public void CancelAll() => manager.CancelAll();

        public bool AreNotificationsEnabled() => manager.AreNotificationsEnabled();

        public int Importance => (int)manager.Importance;
    }
}

namespace AndroidStandIn
{
    /// <summary>A notification on the phone: its id and tag, and what was built.</summary>
    public partial class PostedNotification
    {
        internal PostedNotification(string tag, int id, Android.App.Notification notification, bool foreground)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
            Foreground = foreground;
        }

        public int Id { get; }
        public string Tag { get; }
        public bool Foreground { get; }
        public Android.App.Notification Notification { get; }
        public string ChannelId => Notification.ChannelId;
        public string Title => Notification.Title;
        public string Text => Notification.Text;
        public string BigText => Notification.BigText;
        public IList<string> Lines => Notification.Lines;
        public Android.App.PendingIntent ContentIntent => Notification.ContentIntent;
        public Android.App.PendingIntent FullScreenIntent => Notification.FullScreenIntent;
        public IList<Android.App.NotificationAction> Actions => Notification.Actions;
        public bool AutoCancel => Notification.AutoCancel;
        public bool Ongoing => Notification.Ongoing;

        public override string ToString()
        {
            string text = "#" + Id + " [" + ChannelId + "] " + Title + ": " + (BigText ?? Text);
            if (Lines.Count > 0)
            {
                text += " (" + string.Join("; ", Lines) + ")";
            }
            if (Actions.Count > 0)
            {
                text += " actions: " + string.Join(", ", Actions.Select(a => a.Title));
            }
            return text;
        }
    }

    /// <summary>The notification a builder fills.</summary>
    internal sealed partial class NotificationBuild
    {
        internal readonly Android.App.Notification N = new Android.App.Notification();

        internal NotificationBuild(string channelId)
        {
            N.ChannelId = channelId;
            N.When = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        internal void Flag(Android.App.NotificationFlags flag, bool on)
        {
            if (on)
            {
                N.Flags |= flag;
            }
            else
            {
                N.Flags &= ~flag;
            }
        }

        internal Android.App.Notification Build()
        {
            var copy = new Android.App.Notification
            {
                ChannelId = N.ChannelId, Title = N.Title, Text = N.Text, SubText = N.SubText, BigText = N.BigText,
                BigContentTitle = N.BigContentTitle, SummaryText = N.SummaryText, Ticker = N.Ticker, Category = N.Category,
                Group = N.Group, Priority = N.Priority, SmallIcon = N.SmallIcon, LargeIcon = N.LargeIcon, Color = N.Color,
                Number = N.Number, Visibility = N.Visibility, Defaults = N.Defaults, Flags = N.Flags, Sound = N.Sound,
                Vibrate = N.Vibrate, When = N.When, ContentIntent = N.ContentIntent, DeleteIntent = N.DeleteIntent,
                FullScreenIntent = N.FullScreenIntent, ContentView = N.ContentView, ProgressMax = N.ProgressMax, Progress = N.Progress,
            };
            copy.Lines.AddRange(N.Lines);
            copy.Actions.AddRange(N.Actions);
            return copy;
        }
    }
}
