/*
 * Collects string constants for analytics tags, grouped by screen or flow: the simple
 * intake-moment flow, bottom navigation, the intake schedule and details, adding medicines,
 * Medipedia, notifications, the More screen, reports, flex moments, moment editing and the tour.
 * Values are lowercase snake_case with a screen prefix, apart from the few noted below. Because
 * they are const, their text is fixed into calling code at compile time, so changing a value
 * changes the tag every caller uses.
 */
namespace SelmeTia.Util
{
    public static class AnalyticsTags
    {
        public const string IntakeMomentSimpleFlowMedicineScreen = "intake_simple_medicine_screen";
        public const string IntakeMomentSimpleFlowMomentScreen = "intake_simple_moment_screen";
        public const string IntakeMomentSimpleFlowTimesScreen = "intake_simple_times_screen";

        public const string IntakeMomentSimpleFlowSelectMedicine = "intake_simple_select_medicine";
        public const string IntakeMomentSimpleFlowMedicineSelected = "intake_simple_medicine_selected";
        public const string IntakeMomentSimpleFlowSkipAddMedicine = "intake_simple_add_medicine_skip";

        public const string IntakeMomentSimpleFlowMomentsSelected = "intake_simple_moments_selected";

        public const string IntakeMomentSimpleFlowTimesSelected = "intake_simple_times_selected";

        public const string IntakeMomentSimpleFlowCreateNewMoment = "intake_simple_create_new_moment";
        public const string IntakeMomentSimpleFlowSaveNewMoment = "intake_simple_save_new_moment";

        public const string BottomNavHome = "bottom_nav_home";
        public const string BottomNavIntakes = "bottom_nav_intakes";
        /// <summary>
        /// Despite the MedicalRecord name, the value is bottom_nav_profile; anything matching tags
        /// compares this string, not the member name.
        /// </summary>
        public const string BottomNavMedicalRecord = "bottom_nav_profile";
        public const string BottomNavPharmacy = "bottom_nav_pharmacy";
        public const string BottomNavMore = "bottom_nav_more";

        /// <summary>
        /// These names use Scheme while the values use intake_schema, the same prefix as the
        /// IntakeSchedule moment and medicine tags below.
        /// </summary>
        public const string IntakeSchemeNextWeek = "intake_schema_next_week";
        public const string IntakeSchemePreviousWeek = "intake_schema_previous_week";
        public const string IntakeSchemeToday = "intake_schema_today";
        public const string IntakeSchemeChooseDate = "intake_schema_choose_date";
        public const string IntakeSchemeDateChosen = "intake_schema_date_chosen";

        public const string IntakeDetailsEditTime = "intake_details_edit_time";
        public const string IntakeDetailsEditIcon = "intake_details_edit_icon";

        public const string IntakeSchemeAddIncidental = "intake_schema_add_incidental";
        public const string IntakeSchemeChangeMoments = "intake_schema_change_moments";
        public const string IntakeScheduleMomentClicked = "intake_schema_moment_clicked";
        public const string IntakeScheduleMedicineClicked = "intake_schema_medicine_clicked";
        public const string IntakeMomentsAddNew = "intake_moments_add_new";

        public const string IntakeSelectMedicinePopup = "intake_select_medicine_popup";
        public const string IntakeMedicineFabManual = "intake_medicine_fab_manual";
        public const string IntakeMedicineFabScan = "intake_medicine_fab_scan";
        public const string IntakeMedicineFabSearch = "intake_medicine_fab_search";
        public const string MedicineBarcodeScanned = "medicine_barcode_scanned";
        /// <summary>
        /// Unlike its neighbour, this value has no medicine_ prefix and starts with barcode_.
        /// </summary>
        public const string MedicineBarcodeMedicineNotFound = "barcode_medicine_not_found";

        public const string MedicineIntakeSetupView = "medicine_intake_setup_view";

        /// <summary>
        /// The Medication names in this group map to values beginning with medicine_.
        /// </summary>
        public const string MedicationStockView = "medicine_stock_view";
        public const string MedicationAddIncidental = "medicine_add_incidental";

        public const string MedipediaView = "medipedia_open";
        public const string MedipediaItemClick = "medipedia_item_click";
        public const string MedipediaProductClick = "medipedia_product_click";
        public const string MedipediaStrengthClick = "medipedia_strength_click";

        public const string MedicineColorTapped = "medicine_color_tapped";
        /// <summary>
        /// A bare word with no screen prefix, like the tour constants further down.
        /// </summary>
        public const string MedicineColorTappedColor = "color";

        public const string NotificationSettingsView = "notifications_settings_view";

        public const string IncidentialIntakeView = "incidential_intake_view";

        /// <summary>
        /// The only value here starting with a capital letter, so case-sensitive matching must use
        /// Medication_detail_view exactly.
        /// </summary>
        public const string MedicationDetaiView = "Medication_detail_view";

        public const string MoreView = "more_view";
        public const string MoreReportSelected = "more_report_selected";

        public const string ReportView = "report_view";
        public const string ReportPdfView = "report_pdf_view";
        public const string ReportAddedSelected = "report_added_selected";
        public const string ReportGenerate = "report_generate";

        public const string FlexMomentView = "flex_moment_view";
        /// <summary>
        /// The name says Variable but the value says constant_amount; the string is what ends up as
        /// the tag.
        /// </summary>
        public const string FlexVariableAmount = "flex_moment_constant_amount";
        public const string FlexType = "flex_type";
        public const string FlexClickNewMoment = "flex_moment_new_moment_click";
        public const string FlexClickEditMoment = "flex_moment_edit_moment_click";

        public const string EditMomentViewEditMoment = "edit_moment_dialog_view";
        public const string EditMomentClickTime = "edit_moment_click_time";
        public const string EditMomentClickButton = "edit_moment_click_button";
        public const string EditMomentClickVariableTime = "edit_moment_click_variable_time";
        public const string EditMomentClickIcon = "edit_moment_click_icon";
        public const string EditMomentSave = "edit_moment_save";
        public const string EditMomentCancel = "edit_moment_cancel";

        /// <summary>
        /// MoreTour is the prefixed tag; the next five hold bare words, tour followed by intakes,
        /// profile, pharmacy and youtube.
        /// </summary>
        public const string MoreTour = "more_tour";
        public const string MoreTourParam = "tour";
        public const string MoreTourIntakes = "intakes";
        public const string MoreTourProfile = "profile";
        public const string MoreTourPharmacy = "pharmacy";
        public const string MoreTourYoutube = "youtube";
    }
}
