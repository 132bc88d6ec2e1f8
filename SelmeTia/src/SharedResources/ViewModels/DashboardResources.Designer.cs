namespace SelmeTia {
    using System;
    using System.Reflection;
    
    
    /// <summary>
    ///   Een sterk getypte resourceklasse voor het opzoeken van gelokaliseerde tekenreekzen enz.
    /// </summary>
    // Deze klasse is automatisch gegenereerd door de klasse StronglyTypedResourceBuilder
    // via een hulpprogramma zoals ResGen of Visual Studio.
    // Gebruik "ResGen -str" om deze klasse opnieuw te genereren vanaf de opdrachtregel
    // of u kunt het VS-project opnieuw samenstellen.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class DashboardResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DashboardResources() {
        }
        
        /// <summary>
        ///   Retourneert de in de cache opgeslagen ResourceManager-exemplaar dat wordt gebruikt door deze klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SharedResources.ViewModels.DashboardResources", typeof(DashboardResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overschrijft de huidige CurrentUICulture-eigenschap van de thread voor alle
        ///   resourcebrondozoekbewerkingen die worden gebruikt door deze sterk getypte resourceklasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string CardRemovedMessage {
            get {
                return ResourceManager.GetString("CardRemovedMessage", resourceCulture);
            }
        }
        
        public static string CardRemovedUndo {
            get {
                return ResourceManager.GetString("CardRemovedUndo", resourceCulture);
            }
        }
        
        public static string EndOfCardList {
            get {
                return ResourceManager.GetString("EndOfCardList", resourceCulture);
            }
        }
        
        public static string IntakeCardTitle {
            get {
                return ResourceManager.GetString("IntakeCardTitle", resourceCulture);
            }
        }
        
        public static string IntakeCardBodySingle {
            get {
                return ResourceManager.GetString("IntakeCardBodySingle", resourceCulture);
            }
        }
        
        public static string IntakeCardBodyMultiple {
            get {
                return ResourceManager.GetString("IntakeCardBodyMultiple", resourceCulture);
            }
        }
        
        public static string DashboardButtonView {
            get {
                return ResourceManager.GetString("DashboardButtonView", resourceCulture);
            }
        }
        
        public static string OrderCardTitle {
            get {
                return ResourceManager.GetString("OrderCardTitle", resourceCulture);
            }
        }
        
        public static string OrderCardGeneralBody {
            get {
                return ResourceManager.GetString("OrderCardGeneralBody", resourceCulture);
            }
        }
        
        public static string OrderCardPhotoBody {
            get {
                return ResourceManager.GetString("OrderCardPhotoBody", resourceCulture);
            }
        }
        
        public static string ThanksForResponse {
            get {
                return ResourceManager.GetString("ThanksForResponse", resourceCulture);
            }
        }
        
        public static string StockLeftTitle {
            get {
                return ResourceManager.GetString("StockLeftTitle", resourceCulture);
            }
        }
        
        public static string StockLeftBodyDays {
            get {
                return ResourceManager.GetString("StockLeftBodyDays", resourceCulture);
            }
        }
        
        public static string StockLeftBodyMultiple {
            get {
                return ResourceManager.GetString("StockLeftBodyMultiple", resourceCulture);
            }
        }
        
        public static string OrderNow {
            get {
                return ResourceManager.GetString("OrderNow", resourceCulture);
            }
        }
        
        public static string StockLeftBodyAmount {
            get {
                return ResourceManager.GetString("StockLeftBodyAmount", resourceCulture);
            }
        }
        
        public static string StockLeftBodyAmountNone {
            get {
                return ResourceManager.GetString("StockLeftBodyAmountNone", resourceCulture);
            }
        }
        
        public static string StockLeftBodySingle {
            get {
                return ResourceManager.GetString("StockLeftBodySingle", resourceCulture);
            }
        }
        
        public static string StockLeftBodyNone {
            get {
                return ResourceManager.GetString("StockLeftBodyNone", resourceCulture);
            }
        }
        
        public static string StockLeftTitleNone {
            get {
                return ResourceManager.GetString("StockLeftTitleNone", resourceCulture);
            }
        }
        
        public static string StockLeftNoPrescriptions {
            get {
                return ResourceManager.GetString("StockLeftNoPrescriptions", resourceCulture);
            }
        }
        
        public static string SwipeCardToRemove {
            get {
                return ResourceManager.GetString("SwipeCardToRemove", resourceCulture);
            }
        }
        
        public static string DashboardNoMessagesBody {
            get {
                return ResourceManager.GetString("DashboardNoMessagesBody", resourceCulture);
            }
        }
        
        public static string DashboardNoMessagesTitle {
            get {
                return ResourceManager.GetString("DashboardNoMessagesTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoMedicineTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoMedicineTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoMedicineBody {
            get {
                return ResourceManager.GetString("RetentionCardNoMedicineBody", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyMomentsTitle {
            get {
                return ResourceManager.GetString("RetentionCardEmptyMomentsTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyMomentsBody {
            get {
                return ResourceManager.GetString("RetentionCardEmptyMomentsBody", resourceCulture);
            }
        }
        
        public static string RetentionCardNoStockTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoStockTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoStockBody {
            get {
                return ResourceManager.GetString("RetentionCardNoStockBody", resourceCulture);
            }
        }
        
        public static string RetentionCardNoPharmacyTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoPharmacyTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoPharmacyBody {
            get {
                return ResourceManager.GetString("RetentionCardNoPharmacyBody", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyDossierTitle {
            get {
                return ResourceManager.GetString("RetentionCardEmptyDossierTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyDossierBody {
            get {
                return ResourceManager.GetString("RetentionCardEmptyDossierBody", resourceCulture);
            }
        }
        
        public static string RetentionCardNoBackupTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoBackupTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoBackupBody {
            get {
                return ResourceManager.GetString("RetentionCardNoBackupBody", resourceCulture);
            }
        }
        
        public static string RetentionCardShareSelmetiaTitle {
            get {
                return ResourceManager.GetString("RetentionCardShareSelmetiaTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardShareSelmetiaBody {
            get {
                return ResourceManager.GetString("RetentionCardShareSelmetiaBody", resourceCulture);
            }
        }
        
        public static string RetentionCardNoMedicineButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoMedicineButtonTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyMomentsButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardEmptyMomentsButtonTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoStockButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoStockButtonTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoPharmacyButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardNoPharmacyButtonTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardEmptyDossierButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardEmptyDossierButtonTitle", resourceCulture);
            }
        }
        
        public static string RetentionCardNoBackupButtonTitleIOS {
            get {
                return ResourceManager.GetString("RetentionCardNoBackupButtonTitleIOS", resourceCulture);
            }
        }
        
        public static string RetentionCardNoBackupButtonTitleAndroid {
            get {
                return ResourceManager.GetString("RetentionCardNoBackupButtonTitleAndroid", resourceCulture);
            }
        }
        
        public static string RetentionCardShareSelmetiaButtonTitle {
            get {
                return ResourceManager.GetString("RetentionCardShareSelmetiaButtonTitle", resourceCulture);
            }
        }
        
        public static string GettingStartedCardSetupAlarmsTitle {
            get {
                return ResourceManager.GetString("GettingStartedCardSetupAlarmsTitle", resourceCulture);
            }
        }
        
        public static string GettingStartedCardSetupAlarmsBody {
            get {
                return ResourceManager.GetString("GettingStartedCardSetupAlarmsBody", resourceCulture);
            }
        }
        
        public static string GettingStartedCardSetupAlarmsButtonTitle {
            get {
                return ResourceManager.GetString("GettingStartedCardSetupAlarmsButtonTitle", resourceCulture);
            }
        }
        
        public static string GettingStartedCardTimelineWelcomeTitle {
            get {
                return ResourceManager.GetString("GettingStartedCardTimelineWelcomeTitle", resourceCulture);
            }
        }
        
        public static string GettingStartedCardTimelineWelcomeBody {
            get {
                return ResourceManager.GetString("GettingStartedCardTimelineWelcomeBody", resourceCulture);
            }
        }
        
        public static string GettingStartedCardTimelineWelcomeBodyAndroid {
            get {
                return ResourceManager.GetString("GettingStartedCardTimelineWelcomeBodyAndroid", resourceCulture);
            }
        }
        
        public static string IntakeCardTakeButtonTitle {
            get {
                return ResourceManager.GetString("IntakeCardTakeButtonTitle", resourceCulture);
            }
        }
        
        public static string IntakeCardSkipButtonTitle {
            get {
                return ResourceManager.GetString("IntakeCardSkipButtonTitle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardNotAllFilledInTitle {
            get {
                return ResourceManager.GetString("FilledInStatusCardNotAllFilledInTitle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardNotAllFilledInBody {
            get {
                return ResourceManager.GetString("FilledInStatusCardNotAllFilledInBody", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardNotAllFilledInButtonTitle {
            get {
                return ResourceManager.GetString("FilledInStatusCardNotAllFilledInButtonTitle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllFilledInTitle {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllFilledInTitle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllTakenTitle {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllTakenTitle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllTakenBody {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllTakenBody", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllFilledInBodySingleSingle {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllFilledInBodySingleSingle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllFilledInBodySingleMultiple {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllFilledInBodySingleMultiple", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllFilledInBodyMultipleSingle {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllFilledInBodyMultipleSingle", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardAllFilledInBodyMultipleMultiple {
            get {
                return ResourceManager.GetString("FilledInStatusCardAllFilledInBodyMultipleMultiple", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardNextMomentTextTomorrow {
            get {
                return ResourceManager.GetString("FilledInStatusCardNextMomentTextTomorrow", resourceCulture);
            }
        }
        
        public static string FilledInStatusCardNextMomentTextWithDay {
            get {
                return ResourceManager.GetString("FilledInStatusCardNextMomentTextWithDay", resourceCulture);
            }
        }
        
        public static string IntakeMomentCaps {
            get {
                return ResourceManager.GetString("IntakeMomentCaps", resourceCulture);
            }
        }
        
        public static string AllTakenCaps {
            get {
                return ResourceManager.GetString("AllTakenCaps", resourceCulture);
            }
        }
        
        public static string SomeTakenCaps {
            get {
                return ResourceManager.GetString("SomeTakenCaps", resourceCulture);
            }
        }
        
        public static string NoneTakenCaps {
            get {
                return ResourceManager.GetString("NoneTakenCaps", resourceCulture);
            }
        }
        
        public static string CardsRemovedMessage {
            get {
                return ResourceManager.GetString("CardsRemovedMessage", resourceCulture);
            }
        }
        
        public static string DrivabilityLinkTitle {
            get {
                return ResourceManager.GetString("DrivabilityLinkTitle", resourceCulture);
            }
        }
        
        public static string ClearAllCardsWarningTitle {
            get {
                return ResourceManager.GetString("ClearAllCardsWarningTitle", resourceCulture);
            }
        }
        
        public static string ClearAllCardsWarningMessage {
            get {
                return ResourceManager.GetString("ClearAllCardsWarningMessage", resourceCulture);
            }
        }
        
        public static string TakenTimePopupAnswerAt {
            get {
                return ResourceManager.GetString("TakenTimePopupAnswerAt", resourceCulture);
            }
        }
        
        public static string TakenTimePopupAnswerNotTaken {
            get {
                return ResourceManager.GetString("TakenTimePopupAnswerNotTaken", resourceCulture);
            }
        }
        
        public static string TakenTimePopupAnswerNow {
            get {
                return ResourceManager.GetString("TakenTimePopupAnswerNow", resourceCulture);
            }
        }
        
        public static string TakenTimePopupAnswerOther {
            get {
                return ResourceManager.GetString("TakenTimePopupAnswerOther", resourceCulture);
            }
        }
        
        public static string TakenTimePopupQuestionMedicine {
            get {
                return ResourceManager.GetString("TakenTimePopupQuestionMedicine", resourceCulture);
            }
        }
        
        public static string TakenTimePopupQuestionMoment {
            get {
                return ResourceManager.GetString("TakenTimePopupQuestionMoment", resourceCulture);
            }
        }
        
        public static string TakenTimePopupTitle {
            get {
                return ResourceManager.GetString("TakenTimePopupTitle", resourceCulture);
            }
        }
        
        public static string NextMedicineHelpCardBody {
            get {
                return ResourceManager.GetString("NextMedicineHelpCardBody", resourceCulture);
            }
        }
        
        public static string NextMedicineHelpCardTitle {
            get {
                return ResourceManager.GetString("NextMedicineHelpCardTitle", resourceCulture);
            }
        }
        
        public static string ExampleNotificationCardTitle {
            get {
                return ResourceManager.GetString("ExampleNotificationCardTitle", resourceCulture);
            }
        }
        
        public static string ExampleNotificationCardBody {
            get {
                return ResourceManager.GetString("ExampleNotificationCardBody", resourceCulture);
            }
        }
        
        public static string ExampleNotificationCardShownBody {
            get {
                return ResourceManager.GetString("ExampleNotificationCardShownBody", resourceCulture);
            }
        }
        
        public static string ExampleNotificationCardButton {
            get {
                return ResourceManager.GetString("ExampleNotificationCardButton", resourceCulture);
            }
        }
        
        public static string GettingStartedPharmacyTitle {
            get {
                return ResourceManager.GetString("GettingStartedPharmacyTitle", resourceCulture);
            }
        }
        
        public static string GettingStartedPharmacyBody {
            get {
                return ResourceManager.GetString("GettingStartedPharmacyBody", resourceCulture);
            }
        }
        
        public static string GettingStartedStockTitle {
            get {
                return ResourceManager.GetString("GettingStartedStockTitle", resourceCulture);
            }
        }
        
        public static string WhatsNewInfiniteScrollTitle {
            get {
                return ResourceManager.GetString("WhatsNewInfiniteScrollTitle", resourceCulture);
            }
        }
        
        public static string WhatsNewInfiniteScrollBody {
            get {
                return ResourceManager.GetString("WhatsNewInfiniteScrollBody", resourceCulture);
            }
        }
        
        public static string WhatsNewAlarmClockIconTitle {
            get {
                return ResourceManager.GetString("WhatsNewAlarmClockIconTitle", resourceCulture);
            }
        }
        
        public static string WhatsNewAlarmClockIconBody {
            get {
                return ResourceManager.GetString("WhatsNewAlarmClockIconBody", resourceCulture);
            }
        }
        
        public static string WhatsNewDailySummarySettingTitle {
            get {
                return ResourceManager.GetString("WhatsNewDailySummarySettingTitle", resourceCulture);
            }
        }
        
        public static string WhatsNewDailySummarySettingBody {
            get {
                return ResourceManager.GetString("WhatsNewDailySummarySettingBody", resourceCulture);
            }
        }
        
        public static string ActionableContentCountStepsCompleted {
            get {
                return ResourceManager.GetString("ActionableContentCountStepsCompleted", resourceCulture);
            }
        }
        
        public static string OnboardingStepsTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsLetsStart {
            get {
                return ResourceManager.GetString("OnboardingStepsLetsStart", resourceCulture);
            }
        }
        
        public static string OnboardingStepsFirstMedicineTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsFirstMedicineTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsFirstMedicineBody {
            get {
                return ResourceManager.GetString("OnboardingStepsFirstMedicineBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsFirstMedicineButton {
            get {
                return ResourceManager.GetString("OnboardingStepsFirstMedicineButton", resourceCulture);
            }
        }
        
        public static string OnboardingStepsTestReminderTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsTestReminderTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsTestReminderBody {
            get {
                return ResourceManager.GetString("OnboardingStepsTestReminderBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsTestReminderButton {
            get {
                return ResourceManager.GetString("OnboardingStepsTestReminderButton", resourceCulture);
            }
        }
        
        public static string OnboardingStepsEnterStockTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsEnterStockTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsEnterStockBody {
            get {
                return ResourceManager.GetString("OnboardingStepsEnterStockBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsEnterStockButton {
            get {
                return ResourceManager.GetString("OnboardingStepsEnterStockButton", resourceCulture);
            }
        }
        
        public static string OnboardingStepsPharmacyTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsPharmacyTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsPharmacyBody {
            get {
                return ResourceManager.GetString("OnboardingStepsPharmacyBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsPharmacyButton {
            get {
                return ResourceManager.GetString("OnboardingStepsPharmacyButton", resourceCulture);
            }
        }
        
        public static string OnboardingStepsCompleteOverviewTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsCompleteOverviewTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsCompleteOverviewBody {
            get {
                return ResourceManager.GetString("OnboardingStepsCompleteOverviewBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsCompleteOverviewButton {
            get {
                return ResourceManager.GetString("OnboardingStepsCompleteOverviewButton", resourceCulture);
            }
        }
        
        public static string OnboardingStepsAccountTitle {
            get {
                return ResourceManager.GetString("OnboardingStepsAccountTitle", resourceCulture);
            }
        }
        
        public static string OnboardingStepsAccountBody {
            get {
                return ResourceManager.GetString("OnboardingStepsAccountBody", resourceCulture);
            }
        }
        
        public static string OnboardingStepsAccountButton {
            get {
                return ResourceManager.GetString("OnboardingStepsAccountButton", resourceCulture);
            }
        }
        
        public static string OnboardingFinishedTitle {
            get {
                return ResourceManager.GetString("OnboardingFinishedTitle", resourceCulture);
            }
        }
        
        public static string OnboardingFinishedDidYouKnow {
            get {
                return ResourceManager.GetString("OnboardingFinishedDidYouKnow", resourceCulture);
            }
        }
        
        public static string OnboardingFinishedDidYouKnowRecord {
            get {
                return ResourceManager.GetString("OnboardingFinishedDidYouKnowRecord", resourceCulture);
            }
        }
        
        public static string OnboardingFinishedDidYouKnowPharmacy {
            get {
                return ResourceManager.GetString("OnboardingFinishedDidYouKnowPharmacy", resourceCulture);
            }
        }
        
        public static string OnboardingFinishedDidYouKnowInsights {
            get {
                return ResourceManager.GetString("OnboardingFinishedDidYouKnowInsights", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskTourTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskTourTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskTourBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskTourBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAddMedicationTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionAddMedicationTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAddMedicationBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionAddMedicationBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAddMedicationButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionAddMedicationButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskReviewTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskReviewTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskReviewBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskReviewBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskReviewButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskReviewButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionTrackIntakesTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionTrackIntakesTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionTrackIntakesBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionTrackIntakesBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionTrackIntakesButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionTrackIntakesButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoBackupTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoBackupTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoBackupBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoBackupBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoBackupButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoBackupButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoOrderTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoOrderTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoOrderBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoOrderBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoOrderButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoOrderButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoPrescriberTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoPrescriberTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoPrescriberBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoPrescriberBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoPrescriberButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoPrescriberButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionShareSelmetiaTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionShareSelmetiaTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionShareSelmetiaBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionShareSelmetiaBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionShareSelmetiaButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionShareSelmetiaButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskSuccessTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskSuccessTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskSuccessBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskSuccessBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoStockTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoStockTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoStockBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoStockBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionNoStockButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionNoStockButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionFirstPharmacySetTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionFirstPharmacySetTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionFirstPharmacySetBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionFirstPharmacySetBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionFirstPharmacySetButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionFirstPharmacySetButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskTourResponseTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskTourResponseTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionAskTourResponseBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionAskTourResponseBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingSuccessTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingSuccessTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingSuccessBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingSuccessBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingSuccessButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingSuccessButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingNoSuccessTitle {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingNoSuccessTitle", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingNoSuccessBody {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingNoSuccessBody", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionOnboardingNoSuccessButton {
            get {
                return ResourceManager.GetString("OnboardingRetentionOnboardingNoSuccessButton", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionButtonYes {
            get {
                return ResourceManager.GetString("OnboardingRetentionButtonYes", resourceCulture);
            }
        }
        
        public static string OnboardingRetentionButtonNo {
            get {
                return ResourceManager.GetString("OnboardingRetentionButtonNo", resourceCulture);
            }
        }
    }
}
