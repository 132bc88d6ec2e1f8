/*
 * Exposes the schedule to the UI by passing every date and day lookup to the ScheduleService
 * singleton, which is read on each access instead of being stored. It also supplies placeholder
 * texts for an empty schedule. It decides how many sections the view may show: the fixed rendered
 * count when the service can generate a schedule, otherwise only up to today's section.
 */
using SelmeTia.Services;

namespace SelmeTia.ViewModels.Schedule
{
	public class ScheduleViewModel
	{
        /// <summary>
        /// Re-reads ScheduleService.Instance on every access instead of caching it in the view
        /// model.
        /// </summary>
        private IScheduleService _service { get { return ScheduleService.Instance; } }

        public Date FirstDate { get { return _service.FirstDate; } }
        public Date MaxDate { get { return _service.LastDate; } }

        public string PlaceholderTitle { get { return "Uw schema is nog leeg"; } }
        public string PlaceholderBody { get { return "Ga naar momenten om een medicijn aan uw schema toe te voegen"; } }
        public string PlaceholderButtonTitle { get { return "Momenten"; } }

        public int MaxSections
        {
            get
            {
                // Without schedule generation the count stops at today, so a TodaySection of 6
                // gives 7 sections, indices 0 to 6.
                if (!CanGenerateSchedule)
                {
                    return _service.TodaySection + 1;
                }

                return RenderedSections;
            }
        }

        public int RenderedSections
        {
            get;
            private set;
        }

        public bool CanGenerateSchedule
        {
			get
			{
				return _service.CanGenerateSchedule;
			}
        }

        /// <summary>
        /// Defaults to 21, and MaxSections returns this count only while the service can generate a
        /// schedule.
        /// </summary>
        public ScheduleViewModel(int renderedSections = 21) {
            RenderedSections = renderedSections;
        }

        public int SectionForDate(Date date)
        {
            return _service.GetIndex(date);
        }

        public Date? DateForSection(int section)
        {
            // Yields null instead of throwing when the service returns no day for the section.
            return (Date?)_service.GetScheduleDay(section)?.Date;
        }

        public ScheduleDay GetDay(int section)
        {
            return _service.GetScheduleDay(section);
        }

        public ScheduleDay GetDay(Date date)
        {
            return _service.GetScheduleDay(date);
        }
    }
}
