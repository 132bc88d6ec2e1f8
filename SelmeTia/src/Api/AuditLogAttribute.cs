/*
 * Attaches an AuditLogType and an optional party string to a method; both are set once in the
 * constructor and read-only after that.
 */
using System;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Api
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AuditLogAttribute : Attribute
    {
        public AuditLogAttribute(AuditLogType type, string party = null)
        {
            Type = type;
            Party = party;
        }

        public AuditLogType Type { get; }

        public string Party { get; }
    }
}
