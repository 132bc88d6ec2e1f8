/*
 * A moment row, always active, that also carries a summary string; largeTimes is passed through to
 * the base.
 */
using Intakes = SelmeTia.Models.Intakes;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class MomentViewModelWithSummary : MomentViewModel
    {
        public readonly string Summary;

        public MomentViewModelWithSummary(Intakes.IconType icon, string name, string time, string summary, bool largeTimes = true, Action itemTapAction = null) : base(icon, name, time, true, itemTapAction, largeTimes)

        {
            Summary = summary;
        }
    }
}
