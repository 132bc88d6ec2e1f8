/*
 * Kinds of audit-log entry, from orders and reports to backup events; None is value 0.
 */
namespace SelmeTia.Models.UserDB
{
    public enum AuditLogType
    {
        None,
        MedicinesPassportExport,
        MedicinesOrder,
        MedicinesAdverseEffects,
        Report,
        RequestMedicine,
        BackupCreated,
        BackupEnabled,
        BackupDisabled,
        BackupRestored,
        DatabaseErrorReport
    }
}
