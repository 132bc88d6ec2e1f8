/*
 * Persisted audit-log row in the user database that records when an action of a given type
 * happened and with which party. Name and Explanation turn the stored type into localized display
 * text at read time, so rows hold only the enum and a change to the resources changes how existing
 * entries display. GetAllSorted returns entries newest first.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using System.Linq;
using Xamarin.Essentials;
using System.Collections.Generic;
using SelmeTia.Api;

namespace SelmeTia.Models.UserDB
{
    public class AuditLogEntry : Base<AuditLogEntry>
    {
        public DateTime Date { get; set; }

        public AuditLogType Type { get; set; }

        public string Party { get; set; }

        public static IEnumerable<AuditLogEntry> GetAllSorted()
        {
            // TableQuery ordering is deferred and runs as SQL only when the result is enumerated.
            return AuditLogEntry.TableQuery.OrderByDescending(a => a.Date);
        }

        /// <summary>
        /// Backup entries join two resources with a space, and the iOS wording is chosen from
        /// MedApi.Platform when the property is read; for example, BackupEnabled on iOS gives
        /// AuditLogEntryBackupsIOS, a space, then AuditLogEntryTurnedOn. Created and restored use
        /// the singular iOS resource, enabled and disabled the plural one. DatabaseErrorReport
        /// returns fixed English text, and any unlisted type returns an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case AuditLogType.MedicinesPassportExport:
                        return AppResources.AuditLogEntryMedicationPassport;
                    case AuditLogType.MedicinesOrder:
                        return AppResources.AuditLogEntryRepeatOrder;
                    case AuditLogType.MedicinesAdverseEffects:
                        return AppResources.AuditLogEntrySideEffectReported;
                    case AuditLogType.Report:
                        return AppResources.AuditLogEntryMedicationReport;
                    case AuditLogType.RequestMedicine:
                        return AppResources.AuditLogEntryMedicineNotification;
                    case AuditLogType.BackupCreated:
                        return (MedApi.Platform == SelmeTia.Api.Platform.iOS ? AppResources.AuditLogEntryBackupIOS : AppResources.AuditLogEntryBackup) + " " + AppResources.AuditLogEntryMade;
                    case AuditLogType.BackupEnabled:
                        return (MedApi.Platform == SelmeTia.Api.Platform.iOS ? AppResources.AuditLogEntryBackupsIOS : AppResources.AuditLogEntryBackup) + " " + AppResources.AuditLogEntryTurnedOn;
                    case AuditLogType.BackupDisabled:
                        return (MedApi.Platform == SelmeTia.Api.Platform.iOS ? AppResources.AuditLogEntryBackupsIOS : AppResources.AuditLogEntryBackup) + " " + AppResources.AuditLogEntryTurnedOff;
                    case AuditLogType.BackupRestored:
                        return (MedApi.Platform == SelmeTia.Api.Platform.iOS ? AppResources.AuditLogEntryBackupIOS : AppResources.AuditLogEntryBackup) + " " + AppResources.AuditLogEntryRestored;
                    case AuditLogType.DatabaseErrorReport:
                        return "Database backup";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Only eight types have an explanation; BackupCreated, DatabaseErrorReport and any other
        /// type return an empty string, so callers must handle empty text.
        /// </summary>
        public string Explanation
        {
            get
            {
                switch (Type)
                {
                    case AuditLogType.MedicinesPassportExport:
                        return AppResources.AuditLogEntryMedicationPassportInfo;
                    case AuditLogType.MedicinesOrder:
                        return AppResources.AuditLogEntryRepeatOrderInfo;
                    case AuditLogType.MedicinesAdverseEffects:
                        return AppResources.AuditLogEntrySideEffectInfo;
                    case AuditLogType.Report:
                        return AppResources.AuditLogEntryMedicationReportInfo;
                    case AuditLogType.RequestMedicine:
                        return AppResources.AuditLogEntryOwnInputInfo;
                    case AuditLogType.BackupEnabled:
                        return AppResources.AuditLogEntryBackupEnabledInfo;
                    case AuditLogType.BackupDisabled:
                        return AppResources.AuditLogEntryBackupDisabledInfo;
                    case AuditLogType.BackupRestored:
                        return AppResources.AuditLogEntryBackupRestoredInfo;
                    default:
                        return "";
                }
            }
        }
    }
}
