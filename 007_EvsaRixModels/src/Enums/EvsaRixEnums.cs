using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    //Add any Enums that are present as strings and often repeated across the app
    #region Strings

    public enum HarmonyStandards
    {
        [Description("#95989A")]
        HarmonyLightGrey,

        [Description("#1C1B3A")]
        HarmonyTitleBlue,

        [Description("#E64762")]
        HarmonyErrorColor,

        [Description("#e5e3e0")]
        HarmonyDisabledGrey,

        [Description("#FF9100")]
        HarmonyStandardOrange,

        [Description("#6899E0")]
        HarmonyCancelBtn,

        /// <summary>
        /// "#fff" is the three-digit short form; anything reading these colours must accept both
        /// three and six hex digits.
        /// </summary>
        [Description("#fff")]
        HarmonyBackgroundColor,

        [Description("#A42AFF")]
        SongbookUnderline,

        [Description("#FFFFFF")]
        TextColor,

        /// <summary>
        /// The same hex value serves more than one name, as with HarmonyStandardOrange and
        /// SongbookUnderline with HarmonyStandardPurple, so changing one colour leaves its twin
        /// alone.
        /// </summary>
        [Description("#FF9100")]
        SongListCompleteUnderline,

        [Description("#E6EEF9")]
        HarmonyGridBackgroundColour,

        [Description("#A42AFF")]
        HarmonyStandardPurple,

        [Description("#616076")]
        HarmonySongMenuItemDisabled,

        [Description("#F5F5F5")]
        SongbookInfoGrey,

        [Description("#CCCCCC")]
        SongbookBorders,

        [Description("#797A7B")]
        SonglistProcessingTextColor,

        [Description("#689ADD")]
        LeaveSongbookSecondary,
    }

    public enum LearnHarmoniesEnum
    {
        [Description("Try It")]
        TryIt,

        [Description("Next Step")]
        NextStep
    }

    #endregion

    #region Images

    /// <summary>
    /// The first twelve are inactive images and the next twelve their "_active" versions in the
    /// same genre order, so an active image sits twelve places after its inactive one, e.g.
    /// GenreRock 0 and GenreRockActive 12.
    /// </summary>
    public enum HarmonySelectGenre
    {
        [Description("hh_genre_rock.png")]
        GenreRock,
        [Description("hh_genre_pop.png")]
        GenrePop,
        [Description("hh_genre_bluegrass.png")]
        GenreBluegrass,
        [Description("hh_genre_country.png")]
        GenreCountry,
        [Description("hh_genre_gospel.png")]
        GenreGospel,
        [Description("hh_genre_folk.png")]
        GenreFolk,
        [Description("hh_genre_other.png")]
        GenreOther,
        [Description("hh_genre_choral.png")]
        GenreChoral,
        [Description("hh_genre_jazz.png")]
        GenreJazz,
        [Description("hh_genre_musical_theatre.png")]
        GenreMusicalTheatre,
        [Description("hh_genre_acapella.png")]
        GenreAcapella,
        [Description("hh_genre_barbershop.png")]
        GenreBarbershop,
        [Description("hh_genre_rock_active.png")]
        GenreRockActive,
        [Description("hh_genre_pop_active.png")]
        GenrePopActive,
        [Description("hh_genre_bluegrass_active.png")]
        GenreBluegrassActive,
        [Description("hh_genre_country_active.png")]
        GenreCountryActive,
        [Description("hh_genre_gospel_active.png")]
        GenreGospelActive,
        [Description("hh_genre_folk_active.png")]
        GenreFolkActive,
        [Description("hh_genre_other_active.png")]
        GenreOtherActive,
        [Description("hh_genre_choral_active.png")]
        GenreChoralActive,
        [Description("hh_genre_jazz_active.png")]
        GenreJazzActive,
        [Description("hh_genre_musical_theatre_active.png")]
        GenreMusicalTheatreActive,
        [Description("hh_genre_acapella_active.png")]
        GenreAcapellaActive,
        [Description("hh_genre_barbershop_active.png")]
        GenreBarbershopActive,
    }

    /// <summary>
    /// Within each region images come in step order, and in the two paired regions the active image
    /// sits just before the inactive one, so step n is at 2(n-1) and 2(n-1)+1 from the region's
    /// start.
    /// </summary>
    public enum LearnHarmonyImages
    {


        #region Intro Nav images Active Then Inactive
        [Description("hh_steps_get_started_1_active.png")]
        StepOneActiveImage,

        [Description("hh_steps_get_started_1_inactive.png")]
        StepOneInactiveImage,

        [Description("hh_steps_get_started_2_active.png")]
        StepTwoActiveImage,

        [Description("hh_steps_get_started_2_inactive.png")]
        StepTwoInactiveImage,

        [Description("hh_steps_get_started_3_active.png")]
        StepThreeActiveImage,

        [Description("hh_steps_get_started_3_inactive.png")]
        StepThreeInactiveImage,

        [Description("hh_steps_get_started_4_active.png")]
        StepFourActiveImage,

        [Description("hh_steps_get_started_4_inactive.png")]
        StepFourInactiveImage,

        [Description("hh_steps_get_started_5_active.png")]
        StepFiveActiveImage,

        [Description("hh_steps_get_started_5_inactive.png")]
        StepFiveInactiveImage,
        #endregion

        #region First Step Profile Images
        [Description("hh_steps_get_started_1.png")]
        GetStartedStep1,

        [Description("hh_steps_get_started_2.png")]
        GetStartedStep2,

        [Description("hh_steps_get_started_3.png")]
        GetStartedStep3,

        [Description("hh_steps_get_started_4.png")]
        GetStartedStep4,

        [Description("hh_steps_get_started_5.png")]
        GetStartedStep5,

        #endregion

        #region Inital Calibration Image Popups For Step

        [Description("hh_step_1_active.png")]
        StepOneActive,

        [Description("hh_step_1_inactive.png")]
        StepOneInactive,

        [Description("hh_step_2_active.png")]
        StepTwoActive,

        [Description("hh_step_2_inactive.png")]
        StepTwoInactive,

        [Description("hh_step_3_active.png")]
        StepThreeActive,

        [Description("hh_step_3_inactive.png")]
        StepThreeInactive,

        [Description("hh_step_4_active.png")]
        StepFourActive,

        [Description("hh_step_4_inactive.png")]
        StepFourInactive,

        [Description("hh_step_5_active.png")]
        StepFiveActive,

        [Description("hh_step_5_inactive.png")]
        StepFiveInactive,
        #endregion

        #region Callout Images For Step

        [Description("hh_step_1.png")]
        MicManStepOne,
        [Description("hh_step_2.png")]
        MicManStepTwo,
        [Description("hh_step_3.png")]
        MicManStepThree,
        [Description("hh_step_4.png")]
        MicManStepFour,
        [Description("hh_step_5.png")]
        MicManStepFive,
        #endregion
    }

    public enum HarmonySelectPart
    {
        [Description("hh_select_part_icon.png")]
        SelectPartIcon,
    }

    public enum HarmonySongPopup
    {
        [Description("hh_songlibrary_menu_practice_disabled.png")]
        PracticeSongImageDisabled,

        [Description("hh_songlibrary_menu_navigate_disabled.png")]
        SongbookNavigateImageDisabled,

        [Description("hh_songlibrary_menu_edit_disabled.png")]
        EditVocalPartsImageDisabled,

        [Description("hh_songlibrary_menu_practice.png")]
        PracticeSongImage,

        [Description("hh_songlibrary_menu_navigate.png")]
        SongbookNavigateImage,

        [Description("hh_songlibrary_menu_edit.png")]
        EditVocalPartsImage,
    }

    public enum GoodScanTips
    {
        [Description("hh_scan_tip_out_of_focus.png")]
        OutOfFocus,

        [Description("hh_scan_tip_page_not_flat.png")]
        PageNotFlat,

        [Description("hh_scan_tip_tilted.png")]
        Tilted,

        [Description("hh_scan_tip_too_far_away.png")]
        TooFarAway,

        [Description("hh_scan_tips.png")]
        GoodScanTipLogo,
    }

    public enum HarmonyAnimations
    {
        [Description("scan_and_play_tips_v2.json")]
        ScanTipsAnimation,

        [Description("mainanimationtest.json")]
        PracticeTipsAnimation,

        [Description("copytext.json")]
        PracticeTipsCopy,
    }

    /// <summary>
    /// Sizes are stored as strings, "18" down to "11", and must be parsed to numbers; the last two
    /// use the "file.ttf#Family Name" form, naming the font file and the family inside it.
    /// </summary>
    public enum HarmonyFontStandards
    {
        [Description("18")]
        HarmonyExtraLargeFont,

        [Description("17")]
        HarmonyLargeFont,

        [Description("16")]
        HarmonyMediumFont,

        [Description("14")]
        HarmonySmallFont,

        [Description("13")]
        HarmonyExtraSmallFont,

        [Description("12")]
        HarmonyTinyFont,

        [Description("11")]
        HarmonyExtraTinyFont,

        [Description("Montserrat-Regular.ttf#Montserrat Regular")]
        HarmonyFontFamilyMontserat,

        [Description("Montserrat-SemiBold.ttf#Montserrat SemiBold")]
        HarmonyFontFamilyMontseratBold

    }

    public enum HarmonyButtonStandards
    {
        /// <summary>
        /// The radius is the enum's numeric value, not a Description, so reading it means casting
        /// to int, which gives 10.
        /// </summary>
        ButtonCornerRadius = 10
    }


    public enum TrackerImages
    {

        //signup screens tracker
        [Description("hh_register_tracker_orange.png")]
        OrangeTracker,

        [Description("hh_register_tracker_binding_line.png")]
        BindingLine,
        //tracker images
        [Description("hh_register_tracker_blue.png")]
        BlueDot,
    }

    public enum PhotoReviewImages
    {
        [Description("hh_review_play.png")]
        ReviewPlay,

        [Description("hh_review_stop.png")]
        ReviewStop,
    }
    #endregion
}
