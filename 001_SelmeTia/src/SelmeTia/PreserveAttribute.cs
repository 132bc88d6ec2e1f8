using System;

namespace SelmeTia.RefitInternalGenerated
{
    /// <summary>
    ///     Marks the generated Refit clients in Generated.cs so a linker keeps them: they are only reached by reflection (MedApi.RestServiceFor).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
