/*
 * Names further app constants and stores their strings in DescriptionAttribute values: popup
 * button and popup keys, track and permission keys, notification and status strings, image file
 * names, song-state colours and subscription plans. Some members also carry ExtendedDescription or
 * Label attributes, so a single member can stand for two or three strings that are read for
 * different purposes. Many enums reuse a Description across members, so a received string can
 * match more than one member when compared by Description. Numbers count from zero in declaration
 * order unless a member assigns its own, as in PredefinedSongs and SongStateColors.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    //Add any Enums that are present as strings and often repeated across the app
    #region Strings
    public enum PopupReponse
    {
        /// <summary>
        /// The first five Descriptions equal their own names, so Enum.Parse on a button string such
        /// as "ButtonOne" resolves by name to one of these five and never to a later member that
        /// shares the string.
        /// </summary>
        [Description("ButtonOne")]
        ButtonOne,

        [Description("ButtonTwo")]
        ButtonTwo,

        [Description("ButtonClose")]
        ButtonClose,

        [Description("PrimaryLink")]
        PrimaryLink,

        [Description("SecondaryLink")]
        SecondaryLink,

        /// <summary>
        /// The members below are named for what a popup's button does; each Description is the
        /// button string UniversalPopup sends for it.
        /// </summary>
        [Description("ButtonTwo")]
        Delete,

        /// <summary>
        /// The later members reuse the five strings. "ButtonOne" also belongs to
        /// PrimaryButtonTapped, Return and TryAnotherPhoto; "PrimaryLink" to ReportAnIssue and
        /// Support; "ButtonTwo" to Delete; and "ButtonClose" to Testing. A comparison by
        /// Description therefore matches every member in a group at once.
        /// </summary>
        [Description("ButtonOne")]
        PrimaryButtonTapped,

        [Description("PrimaryLink")]
        ReportAnIssue,

        [Description("ButtonOne")]
        Return,

        [Description("PrimaryLink")]
        Support,

        [Description("ButtonClose")]
        Testing,

        [Description("ButtonOne")]
        TryAnotherPhoto
    }

    /// <summary>
    /// MyRecording is sent or matched as "MyVocals" while its ExtendedDescription "My Vocals" is
    /// the readable label; keep both in step if the track is renamed.
    /// </summary>
    public enum Track
    {
        [Description("MyVocals")]
        [ExtendedDescription("My Vocals")]
        MyRecording,

        [Description("MyPart")]
        [ExtendedDescription("My Part")]
        MyPart,

        /// <summary>
        /// Accompaniment and Piano have only a Description, so of the four tracks just MyRecording
        /// and MyPart carry an ExtendedDescription label.
        /// </summary>
        [Description("Accompaniment")]
        Accompaniment,

        [Description("Piano")]
        Piano,
    }

    /// <summary>
    /// Description values are camelCase keys such as "addSong", so their case must match wherever
    /// these keys are compared.
    /// </summary>
    public enum Permission
    {

        [Description("addSong")]
        AddSong,


        [Description("groupSharing")]
        GroupSharing,

        [Description("pushNotifications")]
        PushNotifications,

        [Description("editParentProfile")]
        EditParentProfile,

        [Description("manageSubscriptions")]
        ManageSubscriptions,

        /// <summary>
        /// This key is all lower case, "enablenotifications", unlike the camelCase
        /// "pushNotifications". The member name is spelled the same, so ToString() and Description
        /// agree for it.
        /// </summary>
        [Description("enablenotifications")]
        enablenotifications
    }

    /// <summary>
    /// Notification types are matched on these upper-case strings, so the exact spelling, with no
    /// separators, has to stay.
    /// </summary>
    public enum Notifications
    {
        /// <summary>
        /// The member names differ from these strings, so Enum.Parse on a received "SONGBOOKSHARED"
        /// finds no member and throws. Only a comparison with the Description leads to
        /// SongbookInviteReceived, which is 0; SongLibraryRemoved is 1.
        /// </summary>
        [Description("SONGBOOKSHARED")]
        SongbookInviteReceived,

        [Description("SONGLIBRARYREMOVEDFROMSONGBOOK")]
        SongLibraryRemoved,
    }

    public enum ScanAndPlayStatus
    {
        /// <summary>
        /// Each Description equals its member's name, so ToString(), the Description and Enum.Parse
        /// all round-trip; Ready is 0, so an unset value of this type reads as Ready.
        /// </summary>
        [Description("Ready")]
        Ready,

        [Description("Error")]
        Error,

        [Description("Processing")]
        Processing,

        [Description("Fail")]
        Fail,

        [Description("IsGenerating")]
        IsGenerating,

        [Description("Success")]
        Success
    }
    #endregion


    #region Premade Song Enums

    /// <summary>
    /// Explicit values 0 and 1 fix each song's number, so reordering members keeps the numbers, and
    /// new songs need new unused values.
    /// </summary>
    public enum PredefinedSongs
    {
        /// <summary>
        /// Descriptions hold the full titles that the member names shorten; GodRest = 1 carries
        /// "God Rest Ye Merry Gentlemen".
        /// </summary>
        [Description("Happy Birthday")]
        HappyBirthday = 0,

        [Description("God Rest Ye Merry Gentlemen")]
        GodRest = 1,
    }

    #endregion


    #region Images
    public enum TextBoxIcons
    {
        /// <summary>
        /// Several icons come as a plain and focused pair at consecutive values: Envelope 0 and
        /// EnvelopeFocused 1, Profile 2 and ProfileFocused 3, Calendar 7 and CalendarFocused 8.
        /// File names mix case, such as "hh_Show_password_2.png" and "HH_Add_Song_Name_Icon.png",
        /// and on a case-sensitive file system each resolves only with its exact case.
        /// </summary>
        [Description("hh_log_in_envelope.png")]
        Envelope,

        [Description("hh_log_in_envelope_focused.png")]
        EnvelopeFocused,

        [Description("hh_profile_1.png")]
        Profile,

        [Description("hh_profile_2.png")]
        ProfileFocused,

        /// <summary>
        /// Password names the "Show" password file and PasswordHidden the "Hide" file, so the
        /// member name and the word inside its file name do not say the same thing.
        /// </summary>
        [Description("hh_Show_password_2.png")]
        Password,

        [Description("hh_Hide_password_2.png")]
        PasswordHidden,


        [Description("hh_input_required.png")]
        RequiredFieldIcon,

        [Description("hh_dob_1.png")]
        Calendar,

        [Description("hh_dob_2.png")]
        CalendarFocused,

        [Description("HH_Add_Song_Name_Icon.png")]
        AddSongNameIcon,

        [Description("HH_Add_Song_Name_Icon_Focused.png")]
        AddSongNameIconFocused,

        [Description("HH_Add_Song_Drive.png")]
        AddSongDrive,

        [Description("HH_Add_Song_Dropbox.png")]
        AddSongDropbox,

        [Description("HH_Add_Song_File_Name_Icon.png")]
        AddSongFileNameIcon,

        /// <summary>
        /// From CalendarInput to XMLSelectedIcon the members are in ordinal name order, so
        /// Email_Default follows EmailInput because "_" sorts after upper-case letters. A member
        /// inserted there moves every later number up by one.
        /// </summary>
        [Description("hh_calendar_input.png")]
        CalendarInput,

        [Description("hh_check.png")]
        Check,

        [Description("hh_clear.png")]
        Clear,

        [Description("hh_close.png")]
        Close,

        [Description("hh_edit_icon.png")]
        EditIcon,

        [Description("hh_email.png")]
        Email,

        [Description("hh_email_error.png")]
        EmailError,

        [Description("hh_email_focused.png")]
        EmailFocused,

        [Description("hh_email_input.png")]
        EmailInput,

        [Description("hh_email_default.png")]
        Email_Default,

        [Description("hh_email_pressed.png")]
        Email_Pressed,

        [Description("hh_error.png")]
        Error,

        [Description("hh_error_icon.png")]
        ErrorIcon,

        [Description("hh_error_message.png")]
        ErrorMessage,

        [Description("hh_hidden.png")]
        Hidden,

        [Description("hh_hide.png")]
        Hide,

        [Description("hh_initial_with_cursor_icon.png")]
        InitialWithCursorIcon,

        [Description("hh_initiall_check_mark_icon.png")]
        InitiallCheckMarkIcon,

        [Description("hh_input_lock_open_outline_gold_px_32.png")]
        InputLockOpenOutlineGoldPx32,

        [Description("hh_input_lock_outline_gold_px_32.png")]
        InputLockOutlineGoldPx32,

        [Description("hh_input_mail_outline_gold_px_32.png")]
        InputMailOutlineGoldPx32,

        [Description("hh_input_mail_outline_light_grey_px_32.png")]
        InputMailOutlineLightGreyPx32,

        [Description("hh_input_person_light_grey_px_32.png")]
        InputPersonLightGreyPx32,

        [Description("hh_input_person_outline_gold_px_32.png")]
        InputPersonOutlineGoldPx32,

        [Description("hh_pdf_selected_icon.png")]
        PdfSelectedIcon,

        [Description("hh_person.png")]
        Person,

        [Description("hh_profile_error.png")]
        ProfileError,

        [Description("hh_profile_input.png")]
        ProfileInput,

        [Description("hh_show.png")]
        Show,

        [Description("hh_shown.png")]
        Shown,

        [Description("hh_user.png")]
        User,

        [Description("hh_user_focused.png")]
        UserFocused,

        [Description("hh_warning.png")]
        Warning,

        [Description("hh_xml_selected_icon.png")]
        XMLSelectedIcon
    }

    /// <summary>
    /// These are all images that are autonomous and not accompanied by a text element
    /// </summary>
    public enum ScanAndPlayImages
    {
        [Description("hh_scan_and_play_bulb.png")]
        ScanAndPlayLogo,

        [Description("hh_play_accompaniment_of_music.png")]
        PlayAccompanimentOfMusic,

        [Description("hh_scanphone.png")]
        scanphone
    }

    public enum PhotoScanning
    {
        /// <summary>
        /// TakePhoto, DeletePhoto and ConfirmPhoto start "hh_Add_song_" with a capital A, but
        /// ConfirmPhotoDisabled starts "hh_add_song_". The enabled and disabled confirm files
        /// therefore differ in case as well as in "_disabled".
        /// </summary>
        [Description("hh_Add_song_take_photo.png")]
        TakePhoto,

        [Description("hh_Add_song_delete.png")]
        DeletePhoto,

        /// <summary>
        /// This is the only name here without ".png", so it resolves as given rather than as an
        /// image file like its neighbours.
        /// </summary>
        [Description("hh_camera_icon")]
        DeletePhotoPopupIcon,

        [Description("hh_Add_song_confirm_tick.png")]
        ConfirmPhoto,

        [Description("hh_add_song_confirm_tick_disabled.png")]
        ConfirmPhotoDisabled,
    }

    public enum SongbookImages
    {
        /// <summary>
        /// Logo is the only member here with an ExtendedDescription, "Song Book Logo".
        /// SongListImages also has a Logo with a different file, so code naming Logo has to qualify
        /// it with its enum.
        /// </summary>
        [ExtendedDescription("Song Book Logo")]
        [Description("hh_songbook_logo.png")]
        Logo,

        [Description("hh_songbook_book.png")]
        BookIcon,

        [Description("hh_songbook_ellipsis.png")]
        Ellipsis,

        [Description("hh_processing_ellipsis.png")]
        ProcessingEllipsis,

        [Description("hh_songbook_burger.png")]
        Burger,

        [Description("hh_songbook_kids.png")]
        KidsBookIcon,
        /// <summary>
        /// KidsEmailRequestIcon holds "hh_thanks_for_joining.png", whose name shares nothing with
        /// the member name.
        /// </summary>
        [Description("hh_thanks_for_joining.png")]
        KidsEmailRequestIcon,

        [Description("hh_actions_ellipse.png")]
        ActionsEllipse,

        [Description("hh_add_button.png")]
        AddButton,

        [Description("hh_bar_graph.png")]
        BarGraph,

        [Description("hh_black_burger_menu.png")]
        BlackBurgerMenu,

        [Description("hh_empty.png")]
        Empty,

        [Description("hh_green_transparent.png")]
        GreenTransparent,

        [Description("hh_home_page.png")]
        HomePage,

        [Description("hh_locked.png")]
        Locked,

        [Description("hh_navbar_header.png")]
        NavbarHeader,

        [Description("hh_options.png")]
        Options,

        [Description("hh_standin_tm.png")]
        Standin_tm
    }

    public enum SongListImages
    {
        [Description("hh_songlist_logo.png")]
        Logo,

        [Description("hh_plus_white.png")]
        AddSong,

        [Description("hh_songlist_done.png")]
        Done,

        [Description("hh_songlist_error.png")]
        Error,

        /// <summary>
        /// QuestionsPending holds "hh_songlist_ready_to_map.png". Casting between enums by number
        /// does not reach the same-named member: SongListImages.QuestionsPending is 4, while
        /// SongStateColors.QuestionsPending is 3.
        /// </summary>
        [Description("hh_songlist_ready_to_map.png")]
        QuestionsPending,

        [Description("hh_songlist_processing.png")]
        Processing,

        [Description("HH_DeleteSong.png")]
        DeleteSongIcon,

        [Description("hh_create_new.png")]
        CreateNew,

        [Description("hh_cross.png")]
        Cross,

        [Description("hh_midi_file_icon_primary_white.png")]
        MidiFileIconPrimaryWhite,

        [Description("hh_praisecharts_logo.png")]
        PraisechartsLogo,

        [Description("hh_profile_collection.png")]
        ProfileCollection,

        [Description("hh_question.png")]
        Question,

        [Description("hh_track_playing.png")]
        TrackPlaying,

        [Description("hh_image_not_found.png")]
        ImageNotFound
    }

    /// <summary>
    /// Numbering starts at 1, so a default zero value matches no member; Failed shares "#E64762"
    /// with HarmonyErrorColor and Proccessing shares "#95989A" with HarmonyLightGrey.
    /// </summary>
    public enum SongStateColors
    {
        /// <summary>
        /// "#CCCCCC" here is also HarmonyStandards.SongbookBorders, Disabled and
        /// DisabledButtonColor.
        /// </summary>
        [Description("#CCCCCC")]
        DefaultOrCompleted = 1,

        [Description("#E64762")]
        Failed = 2,

        [Description("#98DAB6")]
        QuestionsPending = 3,

        [Description("#95989A")]
        Proccessing = 4,

        /// <summary>
        /// Enabled has no value of its own, so it follows Proccessing = 4 as 5 and Opened becomes
        /// 6. Enabled shares "#98DAB6" with QuestionsPending, and Opened shares "#A42AFF" with
        /// HarmonyStandards.Active.
        /// </summary>
        [Description("#98DAB6")]
        Enabled,

        [Description("#A42AFF")]
        Opened
    }

    /// <summary>
    /// Images take consecutive values from 0: the carousel images sit at 3 to 5, the director ones
    /// at 6 and 7, and Member1 to Member5 run from 9 to 13, so member n is at 8 + n.
    /// </summary>
    public enum SubscriptionImages
    {
        [Description("hh_subscription_marketing_icon.png")]
        SubscriptionIcon,

        [Description("hh_subscription_marketing_title.png")]
        SubscriptionTitleImage,

        [Description("hh_inactive_subs.png")]
        InActiveSubs,

        [Description("hh_subscription_carousel_01.png")]
        SubscriptionCarouselOne,

        [Description("hh_subscription_carousel_02.png")]
        SubscriptionCarouselTwo,

        [Description("hh_subscription_carousel_03.png")]
        SubscriptionCarouselThree,

        [Description("hh_subscription_carousel_director_01.png")]
        SubscriptionCarouselDirectorOne,

        [Description("hh_subscription_carousel_director_02.png")]
        SubscriptionCarouselDirectorTwo,

        [Description("hh_graph.png")]
        Graph,

        [Description("hh_member_1.png")]
        Member1,

        [Description("hh_member_2.png")]
        Member2,

        [Description("hh_member_3.png")]
        Member3,

        [Description("hh_member_4.png")]
        Member4,

        [Description("hh_member_5.png")]
        Member5,

        [Description("hh_music_dude.png")]
        MusicDude,

        [Description("hh_no_subscription.png")]
        NoSubscription
    }

    /// <summary>
    /// Each plan holds three strings: Label is the price shown to the user, ExtendedDescription the
    /// store product key and Description a two-letter plan code. Changing a Label does not change
    /// what the store charges.
    /// </summary>
    public enum Subscription
    {
        /// <summary>
        /// Monthly is 0, so a Subscription left at its default value reads as Monthly, not as None,
        /// which is 4.
        /// </summary>
        [Label("$4.99/MONTH")]
        [ExtendedDescription("evsarix1")]
        [Description("MM")]
        Monthly,

        [Label("$49.99/YEAR")]
        [ExtendedDescription("evsarix2")]
        [Description("MA")]
        Annually,

        [Label("$5.99/MONTH")]
        [ExtendedDescription("evsarix3")]
        [Description("DM")]
        MonthlyDirector,

        [Label("$59.99/YEAR")]
        [ExtendedDescription("evsarix4")]
        [Description("DA")]
        AnnuallyDirector,

        /// <summary>
        /// None is the free tier: "$0.00", code "TR" and product key "evsarix0".
        /// </summary>
        [Label("$0.00")]
        [ExtendedDescription("evsarix0")]
        [Description("TR")]
        None,

        /// <summary>
        /// The web plans reuse store keys: "evsarix4" is on AnnuallyDirector and here, "evsarix2"
        /// on Annually and AnnualSubWeb, "evsarix3" on MonthlyDirector and MonthlyShareableSubWeb,
        /// and "evsarix1" on Monthly and MonthlySubWeb. A key can therefore map back to two
        /// members, while the twelve two-letter codes are all different and each points to one
        /// member.
        /// </summary>
        [Label("$59.99/YEAR")]
        [ExtendedDescription("evsarix4")]
        [Description("SA")]
        AnnualShareableSubWeb,

        [Label("$49.99/YEAR")]
        [ExtendedDescription("evsarix2")]
        [Description("WA")]
        AnnualSubWeb,

        [Label("$59.99/YEAR")]
        [ExtendedDescription("evsarix11")]
        [Description("BD")]
        Bundle,

        /// <summary>
        /// Director_Subscription has the same label as MonthlyDirector, "$5.99/MONTH", but a
        /// different key, "evsarix9" against "evsarix3", so equal prices do not mean the same
        /// product key. Bundle likewise matches AnnuallyDirector's label but has its own
        /// "evsarix11".
        /// </summary>
        [Label("$5.99/MONTH")]
        [ExtendedDescription("evsarix9")]
        [Description("DS")]
        Director_Subscription,

        [Label("$5.99/MONTH")]
        [ExtendedDescription("evsarix3")]
        [Description("SM")]
        MonthlyShareableSubWeb,

        [Label("$4.99/MONTH")]
        [ExtendedDescription("evsarix1")]
        [Description("WM")]
        MonthlySubWeb,

        /// <summary>
        /// Special_Director_Subscription shares "$0.00" with None but has the key "evsarix10" and
        /// the code "SD", so the label alone cannot tell this plan from the free tier.
        /// </summary>
        [Label("$0.00")]
        [ExtendedDescription("evsarix10")]
        [Description("SD")]
        Special_Director_Subscription
    }

    /// <summary>
    /// No attributes here, so only member names or positions identify a payment method; renaming or
    /// reordering a member changes that identity.
    /// </summary>
    public enum SubscriptionPaymentMethod
    {
        /// <summary>
        /// Values run GooglePalyStore 0, IOSAppStore 1, InternalPromocode 2 and IsSpecial 3, and
        /// Enum.Parse accepts only these exact spellings unless told to ignore case.
        /// </summary>
        GooglePalyStore,
        IOSAppStore,
        InternalPromocode,
        IsSpecial
    }

    public enum MenuPopupImages
    {
        [Description("hh_burger_menu_about.png")]
        AboutHarmony,
    }

    /// <summary>
    /// Every Description but one repeats its member's name. The exception is NotSubscribedPopup,
    /// whose Description is "NotSubscribed", so for that member ToString() and the Description give
    /// different strings.
    /// </summary>
    public enum PopupMessagingEnums
    {
        [Description("EmptySongbookPopup")]
        EmptySongbookPopup,


        [Description("KidRegistrationError")]
        KidRegistrationError,

        [Description("AcceptDeclineInvite")]
        AcceptDeclineInvite,

        [Description("RequestPermissionPopup")]
        RequestPermissionPopup,

        [Description("RestoreSubscription")]
        RestoreSubscription,

        [Description("SongStillProcessingPopup")]
        SongStillProcessingPopup,

        [Description("SongFailedPopup")]
        SongFailedPopup,

        [Description("PartMappingFailedPopup")]
        PartMappingFailedPopup,

        [Description("AgeGatePopup")]
        AgeGatePopup,

        [Description("HeadsetEnabledPopup")]
        HeadsetEnabledPopup,

        [Description("LoginPopup")]
        LoginPopup,

        [Description("DeleteAccountPopup")]
        DeleteAccountPopup,

        [Description("ForgotPasswordPopup")]
        ForgotPasswordPopup,

        [Description("ForgotPasswordInvalidEmailPopup")]
        ForgotPasswordInvalidEmailPopup,

        [Description("EditAccountPopup")]
        EditAccountPopup,

        [Description("PasswordPopup")]
        PasswordPopup,

        [Description("DeletePhotoPopup")]
        DeletePhotoPopup,

        [Description("DeleteSongPopup")]
        DeleteSongPopup,

        [Description("RepeatPopup")]
        RepeatPopup,

        [Description("ReRecordPopup")]
        ReRecordPopup,

        [Description("NoInternetPopup")]
        NoInternetPopup,

        [Description("AlreadySubscribed")]
        AlreadySubscribed,

        [Description("ChangeTempo")]
        ChangeTempo,

        [Description("NotSubscribed")]
        NotSubscribedPopup,

        [Description("NoMicPermission")]
        NoMicPermission,

        [Description("MinorZendeskPopup")]
        MinorZendeskPopup,

        [Description("ZendeskSuccess")]
        ZendeskSuccess,

        [Description("SharedSongDirectorMapping")]
        SharedSongDirectorMapping,

        /// <summary>
        /// From AccountMessagingCenterFunction to the end the members are in ordinal name order,
        /// which puts CALIBRATIONSCREEN before CalibrationMissing and the lower-case "ok" last.
        /// </summary>
        [Description("AccountMessagingCenterFunction")]
        AccountMessagingCenterFunction,

        [Description("CALIBRATIONSCREEN")]
        CALIBRATIONSCREEN,

        [Description("CalibrationMissing")]
        CalibrationMissing,

        [Description("DobLearnMore")]
        DobLearnMore,

        [Description("ForgotPasswordNetworkCall")]
        ForgotPasswordNetworkCall,

        [Description("ForgotpasswordErrorPopupCancel")]
        ForgotpasswordErrorPopupCancel,

        [Description("InvalidEmailOrPasswordPopup")]
        InvalidEmailOrPasswordPopup,

        [Description("LoadingScreenPop")]
        LoadingScreenPop,

        [Description("LoginTransitionError")]
        LoginTransitionError,

        [Description("MessagingCenterMethod")]
        MessagingCenterMethod,

        [Description("MinorSupport")]
        MinorSupport,

        [Description("NoPermission")]
        NoPermission,

        [Description("NoResults")]
        NoResults,

        [Description("NotReadyPage")]
        NotReadyPage,

        [Description("PermissionMessageCall")]
        PermissionMessageCall,

        [Description("Record")]
        Record,

        [Description("SaveChangesPopUp")]
        SaveChangesPopUp,

        [Description("SongbookRequest")]
        SongbookRequest,

        [Description("SubscriptionLapsedSongList")]
        SubscriptionLapsedSongList,

        [Description("SubscriptionNotFound")]
        SubscriptionNotFound,

        [Description("SubscriptionRestored")]
        SubscriptionRestored,

        [Description("SuccessfulSubscriptionRestore")]
        SuccessfulSubscriptionRestore,

        [Description("TroubleshootingSong")]
        TroubleshootingSong,

        /// <summary>
        /// ok is lower case in both name and value, so an ordinal comparison with "OK" or "Ok" does
        /// not match it.
        /// </summary>
        [Description("ok")]
        ok
    }
    #endregion
}
