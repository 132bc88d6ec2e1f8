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
    MedicinesChanged
}
