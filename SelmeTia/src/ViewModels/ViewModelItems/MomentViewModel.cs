/*
 * Builds a moment row: an icon-and-name title and a single-line time text, both colored by whether
 * the moment is active, plus an optional tap action. Subclasses add selection, amount or summary
 * data through the same constructor.
 */
using Intakes = SelmeTia.Models.Intakes;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class MomentViewModel
    {
        public readonly IconText Title;
        public readonly Text Time;
        public readonly Action ItemTapAction;

        public MomentViewModel(Intakes.IconType icon, string name, string time, bool active = true, Action itemTapAction = null, bool largeTimes = true)
        {
            var titleStyle = new SelmeTiaTextStyle
            {
                Color = active ? SelmeTiaColor.DarkSalmon : SelmeTiaColor.Gray50,
                Weight = SelmeTiaTextStyle.FontWeight.Medium
            };

            // The IconText is always built as active and with no tap action; only the color in
            // titleStyle shows the active state, DarkSalmon when active and Gray50 otherwise.
            Title = new IconText(
                title: name,
                titleImageId: icon.ToString(),
                onTap: null,
                active: true,
                titleStyle: titleStyle);
            
            // Large times are used only when requested and the device is not small. Otherwise the
            // time is formatted with the TimeWithHour resource and shown in the regular, size 17
            // body style.
            largeTimes = largeTimes && !Util.DeviceService.Instance.IsSmall;
            if (!largeTimes)
            {
                time = string.Format(MedicineSetupResources.TimeWithHour, time);
            }

            var timeStyle = largeTimes
                ? SelmeTiaTextStyle.LargeTitleLight()
                : SelmeTiaTextStyle.BodyStyle(false, SelmeTiaTextStyle.FontWeight.Regular, 17, SelmeTiaTextStyle.TextAlignment.Left);
            // The time text is set to autofit on one line with a minimal margin.
            timeStyle.Color = active ? SelmeTiaColor.DarkSalmon : SelmeTiaColor.Gray50;
            timeStyle.AutoFit = true;
            Time = new Text(time, timeStyle, maxLines: 1, margin: Margins.Minimal);
            ItemTapAction = itemTapAction;
        }

        /// <summary>
        /// Lets subclasses pass in title and time texts they have already built.
        /// </summary>
        protected MomentViewModel(IconText title, Text time, Action itemTapAction)
        {
            Title = title;
            Time = time;
            ItemTapAction = itemTapAction;
        }
    }
}
