/*
 * Builds the texts for a hint bubble of one given kind and records, in the locally saved defaults,
 * which kinds the user has dismissed. The constructor fixes the kind and fills the button title
 * and description from resources. Hide adds the kind's name to the viewed list once and saves the
 * defaults. Reload and Save only log, because there is no data to load or persist.
 */
using SelmeTia.Models.UserDB;
using System.Threading.Tasks;

namespace SelmeTia.ViewModels.InfoBubble
{
    public class InfoBubbleViewModel : ViewModel
    {
        public InfoBubbleType BubbleType { get; private set; }
        public string ButtonTitle { get; private set; }
        public string Description { get; private set; }
        public bool IsHidden => true;

        public InfoBubbleViewModel(InfoBubbleType bubbleType)
        {
            BubbleType = bubbleType;
            SetTexts();
        }

        public void Hide()
        {
            // The changed list is assigned back to the property before Save, so the update goes
            // through the setter whatever the getter returns.
            var viewedTypes = LocalDefaults.Instance.ViewedInfoBubbleTypes;

            // The enum name is the stored key. The check keeps duplicates out and skips the save
            // when this kind is already recorded.
            if (!viewedTypes.Contains(BubbleType.ToString()))
            {
                viewedTypes.Add(BubbleType.ToString());

                LocalDefaults.Instance.ViewedInfoBubbleTypes = viewedTypes;
                LocalDefaults.Instance.Save(false);
            }
        }

		public override Task Reload()
		{
            Logger.Log("The infobubble view model has nothing to reload");
            // Task.Delay(0) gives a completed task, so callers can await this without waiting.
            return Task.Delay(0);
        }

		public override Task Save()
		{
            Logger.Log("The infobubble view model has nothing to save");
            return Task.Delay(0);
        }

        private void SetTexts()
        {
            // Every kind shares the same button title; only the description depends on the kind.
            ButtonTitle = InfoBubbleResources.GotItButtonTitle;

            switch (BubbleType)
            {
                case InfoBubbleType.IntakesSchedule:
                    Description = InfoBubbleResources.IntakesSchedule;
                    break;
                case InfoBubbleType.Medication:
                    Description = InfoBubbleResources.Medication;
                    break;
                case InfoBubbleType.DossierDiary:
                    Description = InfoBubbleResources.DossierDiary;
                    break;
                case InfoBubbleType.DossierFeeling:
                    Description = InfoBubbleResources.DossierFeeling;
                    break;
                case InfoBubbleType.DossierPersonalInfo:
                    Description = InfoBubbleResources.DossierPersonalInfo;
                    break;
                case InfoBubbleType.PharmacyMessages:
                    Description = InfoBubbleResources.PharmacyMessages;
                    break;
                case InfoBubbleType.PharmacyOrders:
                    Description = InfoBubbleResources.PharmacyOrders;
                    break;
                // Kinds without a case get an empty description instead of null.
                default:
                    Description = "";
                    break;
            }
        }
    }
}
