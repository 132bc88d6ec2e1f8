/*
 * Lists the reasons alarms get scheduled, and maps the Android app's names for them onto the same
 * numeric values.
 */
using SelmeTia.Models;
using SelmeTia.Services;
using Microsoft.AppCenter.Crashes;


public enum AlarmScheduleReason
{
    Unknown,
    AppStart,
    Boot,
    IntakesChanged,
    FeelingNotificationsChanged,
    RecurringNotificationTriggered,
    Snoozed,
    AppUpdate,
    MedicineTaken,
    MomentTaken,
    OneTimeIntakeAdded,
    TimeZoneChanged,
    TimeChanged,
    RegularPlanning,
    BackupRetrieved,
    MedicinesChanged,

    // The Android app's names of the same reasons
    SystemBootCompleted = Boot,
    DeviceTimezoneChanged = TimeZoneChanged,
    APP_UPDATE = AppUpdate,
    Snooze = Snoozed,
    RegularAlarmService = RegularPlanning,
    AlarmReceiver = RecurringNotificationTriggered,
    MomentChanged = IntakesChanged,
    IntakeMomentDeleted = IntakesChanged,
    SettingsChanged = FeelingNotificationsChanged,
    MedicationRemoved = MedicinesChanged
}
