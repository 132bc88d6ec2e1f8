/*
 * A moment row with a selection flag and a selection tap action. The selection also drives the
 * base's active color, so unselected rows are gray. The add-new-moment tile is unselected, has an
 * empty time, and passes its one action as both the tap action and the selection action.
 */
using Intakes = SelmeTia.Models.Intakes;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class MomentViewModelSelectable : MomentViewModel
    {
        public readonly bool Selected;
        public readonly Action ItemSelectionTapped;

        public MomentViewModelSelectable(Intakes.IconType icon, string name, string time, bool selected, Action itemTapAction = null, Action itemSelectionTapped = null)
            : base(icon, name, time, active: selected, itemTapAction, largeTimes: true)
        {
            Selected = selected;
            ItemSelectionTapped = itemSelectionTapped;
        }

        /// <summary>
        ///     The tile that adds a new moment.
        /// </summary>
        public MomentViewModelSelectable(Action addMomentTapped)
            : this(Intakes.IconType.Generic, "Nieuw moment", "", false, addMomentTapped, addMomentTapped)
        {
        }
    }
}
