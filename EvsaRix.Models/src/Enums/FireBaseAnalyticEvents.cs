/*
 * Pairs each of 167 enum members with a fixed text label held in a System.ComponentModel
 * DescriptionAttribute, so callers can name an event by a typed member while the label text stays
 * separate from the identifier. The attribute is metadata only. Code must read it by reflection to
 * get the label, and calling ToString on a member returns the member name instead. No member has
 * an explicit value, so the first gets the int 0 and each one below gets one more than the member
 * above it. The last member is therefore 166.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// The member name and its label often differ. Intro_Screen_Viewed, for example, carries
    /// "Intro_Screen_View". Any code that matches or sends labels must use the Description lookup
    /// consistently and cannot substitute ToString or Enum.Parse on the label text.
    /// </summary>
    public enum FireBaseAnalyticEvents
    {
        /// <summary>
        /// Numbering starts here at 0 and depends only on declaration order. Inserting, removing or
        /// moving a member shifts the int value of every member below it. That matters only where
        /// the int is stored or compared, not where the name or label is. For example,
        /// PracticeAfterSuccessfulCalibrationButtonTapped is 1, but it would become 2 if a member
        /// were added above it.
        /// </summary>
        [Description("Intro_Screen_View")]
        Intro_Screen_Viewed,

        [Description("Practice_After_Successful_Calibration")]
        PracticeAfterSuccessfulCalibrationButtonTapped,

        [Description("Start_Over_Calibration_Tapped")]
        StartOverCalibrationButtonTapped,

        [Description("Calibration_Intro_Screen_View")]
        CalibrationIntroScreenViewed,

        [Description("Start_Calibration_Button_Tap")]
        Start_Calibration_Button_Tap,

        [Description("Calibration_In_Process_Screen_View")]
        Calibration_In_Process_Screen_View,

        [Description("TryIt_Step1_Button_Tapped")]
        TryStep1ButtonTapped,

        [Description("TryIt_Step2_Button_Tapped")]
        TryStep2ButtonTapped,

        [Description("TryIt_Step3_Button_Tapped")]
        TryStep3ButtonTapped,

        [Description("TryIt_Step4_Button_Tapped")]
        TryStep4ButtonTapped,

        [Description("TryIt_Step5_Button_Tapped")]
        TryStep5ButtonTapped,

        [Description("Next_Step1_Button_Tap")]
        NextStep1ButtonTapped,

        [Description("Next_Step2_Button_Tap")]
        NextStep2ButtonTapped,

        [Description("Next_Step3_Button_Tap")]
        NextStep3ButtonTapped,

        [Description("Next_Step4_Button_Tap")]
        NextStep4ButtonTapped,

        /// <summary>
        /// This label uses start-over wording instead of the Next_StepN pattern of the four members
        /// above. A search for the member name will not turn up the label text, and the reverse is
        /// also true.
        /// </summary>
        [Description("Start_Over_5Steps_Tapped")]
        NextStep5ButtonTapped,

        [Description("Calibration_Intro_Button_Tap")]
        CalibrationIntroButtonTapped,

        [Description("Songbook_Subscribe_Button_Tap")]
        Songbook_Subscribe_Button_Tap,

        [Description("Confirm_DOB_Button_Tap")]
        Confirm_DOB_Button_Tap,

        [Description("Log_In_Link_Tap")]
        Log_In_Link_Tap,

        /// <summary>
        /// Twenty members come before this one, so its int value is 20. Its label is the lowercase
        /// single word "login", unlike the capitalised, underscore-joined style of most labels
        /// around it.
        /// </summary>
        [Description("login")]
        Login_Tapped,

        [Description("Get_Started_Button_tap")]
        Get_Started_Button_Tapped,

        [Description("Create_Account_Button_Tap")]
        CreateAccountButtonTap,

        [Description("First_Screen_Subscription_Flow")]
        SubscriptionMarketingViewed,

        [Description("Subscription_Screen_Views")]
        SubscriptionScreenViewed,

        /// <summary>
        /// Value 25, labelled "Monthly_Subscription". MakePurchaseMonthly further down is a
        /// separate member with its own label ("MakePurchaseMonthly", value 118), so the two are
        /// never interchangeable by label or by number.
        /// </summary>
        [Description("Monthly_Subscription")]
        MonthlySubscription,

        [Description("Annual_Subscription")]
        AnnualSubscription,

        [Description("Subscription_Tapped")]
        FinalSubscriptionTapped,

        [Description("Name_Screen_View")]
        NameScreenViewed,

        [Description("Save_Name_Button_Tap")]
        ContinueOnName,

        [Description("Save_DOB_Button_Tap")]
        Save_DOB_Button_Tap,

        [Description("Start_Registration_Button_Tap")]
        Step1CreateAccount,

        /// <summary>
        /// Value 32. Its label is the lowercase "sign_up". Step1CreateAccount above and
        /// CreateAccountButtonTap carry different, capitalised labels, so each of the three needs
        /// its own member when compared.
        /// </summary>
        [Description("sign_up")]
        SignUpButtonTapped,

        /// <summary>
        /// The label is "DOB_Screen_Viewed". DobPageView near the end is a different member whose
        /// label is "DobPageView", so matching on either label finds only its own member.
        /// </summary>
        [Description("DOB_Screen_Viewed")]
        DOBScreenViewed,

        [Description("Open_5_Steps")]
        Open_5_Steps,

        [Description("Bluetooth_Tip_Screen_View")]
        Bluetooth_Tip_Screen_View,

        [Description("Practice_Screen_View")]
        Practice_Screen_View,

        [Description("Subscription_Success")]
        Subscription_Success,

        [Description("Start_5_Steps_Button_Tap")]
        Start_5_Steps_Button_Tap,

        [Description("Record_Button_Tap")]
        Record_Button_Tap,

        [Description("Play_Button_Tap")]
        Play_Button_Tap,

        [Description("Log_In_Screen_View")]
        Log_In_Screen_View,

        [Description("Log_In_Button_Tap")]
        Log_In_Button_Tap,

        [Description("Change_Tempo_Button_Tap")]
        Change_Tempo_Button_Tap,

        [Description("Confirm_Part_Selection_Button_Tap")]
        Confirm_Part_Selection_Button_Tap,

        [Description("Adjust_Octave_Button_Tap")]
        Adjust_Octave_Button_Tap,

        [Description("Confirm_Song_Deletion")]
        Confirm_Song_Deletion,

        [Description("Delete_Song_Edit_Vocal_Part_Button")]
        Delete_Song_Edit_Vocal_Part_Button,

        [Description("Initiate_Delete_Song")]
        Initiate_Delete_Song,

        [Description("Select_Part_Screen_View")]
        Select_Part_Screen_View,

        /// <summary>
        /// The label is "Forgot_Password_Link_Tap". ForgottenPasswordAttempt later in the enum
        /// carries a different label, so the two never collide.
        /// </summary>
        [Description("Forgot_Password_Link_Tap")]
        Forgot_Password_Link_Tap,

        [Description("Delete_Song_Screen_View")]
        Delete_Song_Screen_View,

        [Description("Metronome_Button_Tap")]
        Metronome_Button_Tap,

        [Description("Start_Over_Button_Tap")]
        Start_Over_Button_Tap,

        [Description("Open_Parts_Volume")]
        Open_Parts_Volume,

        [Description("Save_Octave_Changes")]
        Save_Octave_Changes,

        [Description("TakePhotos_Button_Tap")]
        TakePhotosTapped,

        [Description("UploadFile_Button_Tap")]
        UploadPhotosTapped,

        [Description("Name_Song_Screen_View")]
        NameSongScreenViewed,

        [Description("Save_Song_Name_Button_Tap")]
        SaveSongNameTapped,

        [Description("SetTempo_Screen_View")]
        SetTempoScreenViewed,

        [Description("Save_Tempo_Button_Tap")]
        SaveTempoButtonTapped,

        [Description("SongBPM_Link_Tap")]
        SongBPMTapped,

        [Description("Explainer_Practice_Button_Tap")]
        Explainer_Practice_Button_Tap,

        [Description("Tempo_Help_View")]
        TempoScreenViewed,

        [Description("Review_Navigation_Prev")]
        NavigationPrevTapped,

        /// <summary>
        /// This member name starts with a lowercase letter, unlike its neighbour
        /// NavigationPrevTapped. Enum.Parse without ignoreCase accepts only this exact casing.
        /// </summary>
        [Description("Review_Navigation_Next")]
        navigationNextTapped,

        [Description("Play_Preview_Tap")]
        PlayPreviewTapped,

        [Description("Done_Review_Button_Tap")]
        DoneReviewTapped,

        [Description("Finish_Song_Add_Tap")]
        FinishSongAddTapped,

        [Description("Upload_Finish_Song_Add_Tap")]
        UploadFinishSongAddTapped,

        [Description("Processing_Screen_View")]
        ProcessingScreenViewed,

        [Description("Return_to_Songbook_Button_Tap")]
        ReturnToSongbookTapped,

        [Description("Add_Song_Button_Tap")]
        AddNewSongTapped,

        /// <summary>
        /// The label text does not reuse the member name's middle segment. The member therefore has
        /// to be found by its name in code and by its label in label-based lookups.
        /// </summary>
        [Description("Open_EvsaRix_Songbook")]
        OpenHHSongBook,

        [Description("Open_My_Songbook")]
        OpenMySongbook,

        /// <summary>
        /// The genre selections form a contiguous run from ChoralSelected (76) to OtherSelected
        /// (87). Each label adds an underscore before "Selected", and MusicalTheatreSelected also
        /// splits its first word, giving "Musical_Theatre_Selected".
        /// </summary>
        [Description("Choral_Selected")]
        ChoralSelected,
        [Description("Gospel_Selected")]
        GospelSelected,
        [Description("Jazz_Selected")]
        JazzSelected,
        [Description("Musical_Theatre_Selected")]
        MusicalTheatreSelected,
        [Description("Country_Selected")]
        CountrySelected,
        [Description("Pop_Selected")]
        PopSelected,
        [Description("Folk_Selected")]
        FolkSelected,
        [Description("Acapella_Selected")]
        AcapellaSelected,
        [Description("Barbershop_Selected")]
        BarbershopSelected,
        [Description("Bluegrass_Selected")]
        BluegrassSelected,
        [Description("Rock_Selected")]
        RockSelected,
        [Description("Other_Selected")]
        OtherSelected,

        /// <summary>
        /// From here to the end, each label equals its member name exactly. For these 79 members,
        /// ToString and the Description lookup give the same text. This member is value 88.
        /// </summary>
        [Description("ACTIONNAVPAGE")]
        ACTIONNAVPAGE,

        [Description("AddSongSaveTempo")]
        AddSongSaveTempo,

        [Description("AddSongSeeMoreInfo")]
        AddSongSeeMoreInfo,

        [Description("AddSongsFromList")]
        AddSongsFromList,

        [Description("AttemptedLogin")]
        AttemptedLogin,

        /// <summary>
        /// Value 93. The label is upper case with underscores, while Calibration, CalibrationFail
        /// and CalibrationSuccess just below use mixed case. Label comparisons that are
        /// case-sensitive treat these as unrelated strings.
        /// </summary>
        [Description("CALIBRATION_COMPLETE")]
        CALIBRATION_COMPLETE,

        [Description("CALIBRATION_STARTED")]
        CALIBRATION_STARTED,

        [Description("Calibration")]
        Calibration,

        [Description("CalibrationFail")]
        CalibrationFail,

        [Description("CalibrationSuccess")]
        CalibrationSuccess,

        [Description("CreateAccountFromSong")]
        CreateAccountFromSong,

        [Description("DobPageContinue")]
        DobPageContinue,

        [Description("DobPageView")]
        DobPageView,

        /// <summary>
        /// Value 96. The label keeps the member name's mixed prefix and upper-case segments
        /// unchanged, as does every other member in this trailing block.
        /// </summary>
        [Description("FBA_ACCOUNTS_PRO_SONGBOOK")]
        FBA_ACCOUNTS_PRO_SONGBOOK,

        [Description("FBA_SongBookPage_BTN_EDIT_SONGBOOK")]
        FBA_SongBookPage_BTN_EDIT_SONGBOOK,

        [Description("FBA_SongBookPage_BTN_MY_SONGBOOK")]
        FBA_SongBookPage_BTN_MY_SONGBOOK,

        [Description("ForgottenPasswordAttempt")]
        ForgottenPasswordAttempt,

        [Description("GoToSongbook")]
        GoToSongbook,

        [Description("ImportPDF")]
        ImportPDF,

        [Description("LHCLICKSTARTAGAIN")]
        LHCLICKSTARTAGAIN,

        [Description("LHSTEPFOUR")]
        LHSTEPFOUR,

        [Description("LHSTEPONE")]
        LHSTEPONE,

        [Description("LHSTEPTHREE")]
        LHSTEPTHREE,

        [Description("LHSTEPTWO")]
        LHSTEPTWO,

        [Description("LaunchedOctaveAdjust")]
        LaunchedOctaveAdjust,

        [Description("LearnHarmoniesScreentButtonTapped")]
        LearnHarmoniesScreentButtonTapped,

        [Description("LogInPage")]
        LogInPage,

        [Description("LogInPageOpened")]
        LogInPageOpened,

        /// <summary>
        /// MakePurchaseAnnually, MakePurchaseCompleted, MakePurchaseMonthly and MakePurchaseStarted
        /// sit in alphabetical order as values 116 through 119. Inserting another member among them
        /// would renumber the rest of the enum.
        /// </summary>
        [Description("MakePurchaseAnnually")]
        MakePurchaseAnnually,

        [Description("MakePurchaseCompleted")]
        MakePurchaseCompleted,

        [Description("MakePurchaseMonthly")]
        MakePurchaseMonthly,

        [Description("MakePurchaseStarted")]
        MakePurchaseStarted,

        [Description("MoreInfoOnBPMTapped")]
        MoreInfoOnBPMTapped,

        [Description("NamePageContinue")]
        NamePageContinue,

        [Description("NamePageView")]
        NamePageView,

        [Description("OctaveAdjustment")]
        OctaveAdjustment,

        [Description("OnboardingCreateAccount")]
        OnboardingCreateAccount,

        [Description("OnboardingSubscriptionViewMarketing")]
        OnboardingSubscriptionViewMarketing,

        [Description("Open_AddSongName")]
        Open_AddSongName,

        [Description("PDFSpecifyBPMPageHit")]
        PDFSpecifyBPMPageHit,

        [Description("PDFUploadHit")]
        PDFUploadHit,

        [Description("PopupEnteredDeletePopup")]
        PopupEnteredDeletePopup,

        [Description("PopupSelectedDelete")]
        PopupSelectedDelete,

        [Description("PopupSelectedDeleteConfirm")]
        PopupSelectedDeleteConfirm,

        [Description("PopupSelectedEditVocalPart")]
        PopupSelectedEditVocalPart,

        [Description("PracticeFiveSteps")]
        PracticeFiveSteps,

        [Description("PracticeParts")]
        PracticeParts,

        [Description("PracticePlay")]
        PracticePlay,

        [Description("PracticeRecord")]
        PracticeRecord,

        [Description("PracticeRepeat")]
        PracticeRepeat,

        /// <summary>
        /// Value 139. PracticeScreenEntered and Practice_Screen_View earlier are separate members
        /// with separate labels, so neither label maps back to the other member.
        /// </summary>
        [Description("PracticeScreenEntered")]
        PracticeScreenEntered,

        [Description("PracticeStepFive")]
        PracticeStepFive,

        [Description("PracticeStepFour")]
        PracticeStepFour,

        [Description("PracticeStepOne")]
        PracticeStepOne,

        [Description("PracticeStepThree")]
        PracticeStepThree,

        [Description("PracticeStepTwo")]
        PracticeStepTwo,

        [Description("PracticeTempo")]
        PracticeTempo,

        [Description("PracticeTryRecordingWithOutHeadphonesOrBluetooth")]
        PracticeTryRecordingWithOutHeadphonesOrBluetooth,

        [Description("Practice_Help")]
        Practice_Help,

        /// <summary>
        /// The label repeats "Practice" twice, exactly as the member name does. Because this block
        /// keeps name and label identical, a rename must change both together or they will stop
        /// matching.
        /// </summary>
        [Description("Practice_Practice_Help_next")]
        Practice_Practice_Help_next,

        [Description("RegCreateAccountStart")]
        RegCreateAccountStart,

        [Description("RegistrationStarted")]
        RegistrationStarted,

        [Description("ScanAndPlayAccept")]
        ScanAndPlayAccept,

        [Description("ScanSheetMusic")]
        ScanSheetMusic,

        [Description("Select_Part_Page")]
        Select_Part_Page,

        [Description("Sheet_Music_Enter_Song_Name")]
        Sheet_Music_Enter_Song_Name,

        [Description("SubSubscribe")]
        SubSubscribe,

        /// <summary>
        /// Value 146. The member name and label are the same short string as written, and they are
        /// only meaningful to whatever code reads them.
        /// </summary>
        [Description("SubWUMB")]
        SubWUMB,

        [Description("SubWUSB")]
        SubWUSB,

        [Description("TAP_CHANGE_TEMPO_POPUP")]
        TAP_CHANGE_TEMPO_POPUP,

        [Description("UploadBPMDone")]
        UploadBPMDone,

        [Description("UploadProcessing")]
        UploadProcessing,

        [Description("UploadProcessingToDashboard")]
        UploadProcessingToDashboard,

        [Description("UploadSetupBPMPage_Loaded")]
        UploadSetupBPMPage_Loaded,

        [Description("UploadSongPDF")]
        UploadSongPDF,

        [Description("WalkThroughPageGetStartedTapped")]
        WalkThroughPageGetStartedTapped,

        [Description("WalkThroughPageLogInTapped")]
        WalkThroughPageLogInTapped,

        [Description("WalkThroughPageOpened")]
        WalkThroughPageOpened,

        /// <summary>
        /// The last member, value 166. A member appended after it would take 167 without shifting
        /// any existing value, unlike an insertion anywhere above.
        /// </summary>
        [Description("YourSongPage")]
        YourSongPage
    }
}
