/*
 * Flag permissions combine bitwise, so 0x3 means both; zero has no name.
 */
using System;
namespace SelmeTia.ViewModels.Interfaces
{
    [Flags]
    public enum PermissionType
    {
        AlarmNotification = 0x1,
        PharmacyMessages = 0x2,
    }
}
