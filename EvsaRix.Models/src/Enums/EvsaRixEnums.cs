/*
 * Maps named constants for colours, captions, image files, animation files and fonts to strings
 * held in DescriptionAttribute, whose Description property is how System.ComponentModel exposes
 * that text once the attribute is read from a member by reflection. Each enum holds one kind of
 * value. The member name is what code refers to, while the Description string is the colour code,
 * caption, file name or size it stands for. Numeric values are implicit and count from zero in
 * declaration order, except for the single member of HarmonyButtonStandards. Position matters in
 * the genre and step-image enums, where one member's index is computed from another's, so
 * inserting a member shifts every later number.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums
{
    //Add any Enums that are present as strings and often repeated across the app
    #region Strings

    public enum HarmonyStandards
    {
        /// <summary>
        /// Colour values are "#" with six hex digits, apart from the three-digit "#fff" below. One
        /// value often serves several names: "#95989A" is also ColorGray, EvsaRixGray, HarmonyGray
        /// and Tertiary, so turning a colour string back into a member cannot give a single answer.
        /// </summary>
        [Description("#95989A")]
        HarmonyLightGrey,

        [Description("#1C1B3A")]
        HarmonyTitleBlue,

        [Description("#E64762")]
        HarmonyErrorColor,

        /// <summary>
        /// These digits are lower case, while DividerColor holds the same colour as "#E5E3E0". An
        /// ordinal string comparison treats the two as different, so colour strings from this enum
        /// only match reliably when compared ignoring case or after parsing them into colours.
        /// </summary>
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

        /// <summary>
        /// From Active to the last member the names are in ordinal, case-sensitive order with upper
        /// case before lower case. That is why BG_CLR precedes Background and why borderPurple and
        /// textPurple come last. A member inserted to keep that order takes the number of the
        /// member it displaces and pushes every later member up by one.
        /// </summary>
        [Description("#A42AFF")]
        Active,

        [Description("#FFF4D6")]
        AlertMessagingContent,

        [Description("#FFD23F")]
        AlertYellow,

        [Description("#FFFFFF")]
        AppBodyBackgroundColor,

        [Description("#FFFFFF")]
        BG_CLR,

        [Description("#FFFFFF")]
        Background,

        [Description("#F5F5F5")]
        BackgroundBaseColor,

        [Description("#1C1B3A")]
        BaseColor,

        [Description("#FFFFFF")]
        BgWhite,

        [Description("#000000")]
        Black,

        [Description("#6899E0")]
        Blue,

        /// <summary>
        /// The hex digits in the names Blue0079BF and DarkNavy6F6F80 repeat their own values, so
        /// editing either value leaves a name that no longer describes it.
        /// </summary>
        [Description("#0079BF")]
        Blue0079BF,

        [Description("#032A45")]
        Blue032A45,

        [Description("#1F6FD1")]
        BluePen,

        [Description("#1C1B3A")]
        BrandDark,

        [Description("#E6EEF9")]
        BrandLight,

        [Description("#FF2E93")]
        BrightPink,

        [Description("#F2B705")]
        ButtonGold,

        [Description("#2EAD6B")]
        ButtonGreen,

        [Description("#FF9100")]
        BuyNow,

        [Description("#6899E0")]
        Cancel,

        [Description("#000000")]
        ColorBlack,

        [Description("#4A4A4A")]
        ColorDarkGrey,

        [Description("#98DAB6")]
        ColorFive,

        [Description("#95989A")]
        ColorGray,

        [Description("#F7F7F7")]
        ColorGrayXXLight,

        [Description("#4CAF50")]
        ColorGreen,

        [Description("#2E7D32")]
        ColorGreenDark,

        [Description("#3BB273")]
        ColorMainGreen,

        [Description("#797A7B")]
        ColorMediumGrey,

        [Description("#A42AFF")]
        ColorOne,

        [Description("#E64762")]
        ColorRed,

        [Description("#6899E0")]
        ColorThree,

        [Description("#FF9100")]
        ColorTwo,

        [Description("#E6EEF9")]
        ControlHighlight,

        [Description("#1C1B3A")]
        Controls,

        [Description("#1F8EFA")]
        CtaBlue,

        [Description("#1C2D5A")]
        DarkBlueTitle,

        [Description("#616076")]
        DarkGreyBtn,

        [Description("#6F6F80")]
        DarkNavy6F6F80,

        [Description("#E07A00")]
        DarkOrange,

        [Description("#4B1C7A")]
        DarkPurple,

        [Description("#3D1A6E")]
        DarkPurpleText,

        [Description("#E64762")]
        DeleteButtonColor,

        [Description("#CCCCCC")]
        Disabled,

        [Description("#CCCCCC")]
        DisabledButtonColor,

        [Description("#E5E3E0")]
        DividerColor,

        [Description("#1C1B3A")]
        Enabled,

        [Description("#E64762")]
        ErrorRed,

        [Description("#6899E0")]
        EvsaRixBlue,

        [Description("#95989A")]
        EvsaRixGray,

        [Description("#1C1B3A")]
        FontColor,

        [Description("#A42AFF")]
        FontHighlightColor,

        [Description("#1C1B3A")]
        FontStandardColor,

        [Description("#F2B705")]
        Gold,

        [Description("#808080")]
        Gray,

        [Description("#BDBDBD")]
        Grayed,

        [Description("#9E9E9E")]
        Grayscale,

        [Description("#E0E0E0")]
        GreyedOutColour,

        [Description("#BDBDBD")]
        GreyedOutColourButton,

        [Description("#1A1A1A")]
        HHBlack,

        [Description("#E6EEF9")]
        HHLightBlue,

        [Description("#1C1B3A")]
        HHPrimaryText,

        [Description("#FFD23F")]
        HHYellow,

        [Description("#A42AFF")]
        HarmonyColorPrimary,

        [Description("#E64762")]
        HarmonyColorRed,

        [Description("#95989A")]
        HarmonyGray,

        [Description("#616076")]
        HarmonyGrayBrand,

        [Description("#3C3C3C")]
        HarmonyGrayDark,

        [Description("#98DAB6")]
        HarmonyGreen,

        [Description("#A42AFF")]
        HarmonyPurple,

        [Description("#E64762")]
        HarmonyRed,

        [Description("#1C1B3A")]
        HarmonyText,

        [Description("#FFFFFF")]
        HarmonyWhite,

        [Description("#1C1B3A")]
        Header1,

        [Description("#FF9100")]
        Highlight,

        [Description("#E6EEF9")]
        HighlightedLink3,

        [Description("#FCB957")]
        HoneyCrayola,

        [Description("#ED2939")]
        ImperialRed,

        [Description("#333333")]
        LIGHTBLACK,

        [Description("#ADD8E6")]
        LightBlue,

        [Description("#F7E7A1")]
        LightGold,

        [Description("#D3D3D3")]
        LightGrayOpacity,

        [Description("#D0D0D0")]
        LightGreyPen,

        [Description("#F3E9FF")]
        LightPurpleBackground,

        [Description("#797A7B")]
        MED_GREY,

        [Description("#FFFFFF")]
        MainBackground,

        [Description("#1C1B3A")]
        MainFooterBackgroundColor,

        [Description("#1C1B3A")]
        MenuTextColor,

        [Description("#222222")]
        OFF_BLACK,

        [Description("#FAFAFA")]
        OFF_WHITE,

        [Description("#FF9100")]
        Orange,

        [Description("#FF69B4")]
        PINK,

        [Description("#E5E5E5")]
        PaleGray,

        [Description("#FFEFD5")]
        PapayaWhip,

        [Description("#FF4FA3")]
        PowerPinkishHighlight,

        [Description("#1C1B3A")]
        Primary,

        [Description("#A42AFF")]
        PrimaryButtonBackground,

        [Description("#7A1FC2")]
        PrimaryButtonBackgroundDarker,

        [Description("#2B2A55")]
        PrimaryMidDark,

        [Description("#FF9100")]
        PrimaryOrange,

        [Description("#E64762")]
        PrimaryRed,

        [Description("#FFFFFF")]
        PrimaryWhite,

        [Description("#A42AFF")]
        Purple,

        [Description("#B75CFF")]
        PurpleGradientTop,

        [Description("#EE204D")]
        RedCrayola,

        [Description("#DC3545")]
        RedDanger,

        [Description("#FFFFFF")]
        Secondary,

        [Description("#4A78C2")]
        SecondaryDark,

        [Description("#616076")]
        SecondaryFontColor,

        [Description("#5A87D0")]
        SecondaryMidDark,

        [Description("#F28B9B")]
        SecondaryRed,

        [Description("#000000")]
        Standard_Black,

        [Description("#1A1A1A")]
        Standard_Black2,

        [Description("#0000FF")]
        Standard_Blue,

        [Description("#E0E0E0")]
        Standard_Gray1,

        [Description("#800080")]
        Standard_Purple,

        [Description("#FFFFFF")]
        Standard_White,

        [Description("#FFFF00")]
        Standard_Yellow,

        [Description("#95989A")]
        Tertiary,

        [Description("#1F6FD1")]
        TextColorBlue,

        [Description("#6899E0")]
        TextLinkColor,

        [Description("#1C2D5A")]
        ThemeDarkBlue,

        [Description("#D9D9D9")]
        ThemeLightGrey1,

        [Description("#8F00FF")]
        Violet,

        [Description("#FFFFFF")]
        White,

        [Description("#FFFFFF")]
        WhiteMain,

        [Description("#722F37")]
        WineRed,

        [Description("#A42AFF")]
        borderPurple,

        [Description("#A42AFF")]
        textPurple
    }

    /// <summary>
    /// Descriptions here are captions containing a space, so ToString() gives "TryIt" and
    /// "NextStep" while the Description gives "Try It" and "Next Step".
    /// </summary>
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
        /// <summary>
        /// Inactive files follow "hh_genre_&lt;genre&gt;.png" and active ones add "_active" before
        /// ".png"; GenreBarbershop, at 11, closes the inactive half.
        /// </summary>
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
        /// <summary>
        /// GenreRockActive is 12, the first active image. The offset of twelve holds only while
        /// both halves list the same genres in the same order; adding one genre to both halves
        /// makes the offset thirteen, so GenreRockActive would become 13.
        /// </summary>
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
        /// <summary>
        /// This region runs from 0 to 9, StepOneActiveImage 0 through StepFiveInactiveImage 9, with
        /// files named "hh_steps_get_started_&lt;n&gt;_active.png" and "..._inactive.png".
        /// </summary>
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
        /// <summary>
        /// One image per step from 10 to 14, so step n is at 9 + n; these files reuse the
        /// "hh_steps_get_started_&lt;n&gt;" stem of the first region without a state suffix.
        /// </summary>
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

        /// <summary>
        /// This region spans 15 to 24, so the active image for step n is at 15 + 2(n-1):
        /// StepThreeActive is 19 and StepThreeInactive 20. The member names differ from the first
        /// region's only by lacking "Image", but the files use the shorter "hh_step_&lt;n&gt;_"
        /// stem, so the two sets are different files.
        /// </summary>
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

        /// <summary>
        /// Values 25 to 29, one per step, so step n is at 24 + n; "hh_step_&lt;n&gt;.png" has no
        /// state suffix, which sets it apart from "hh_step_&lt;n&gt;_active.png" above.
        /// </summary>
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

        /// <summary>
        /// MicMan (30) and SpeakerAndMic (31) belong to no step group, and the members after them
        /// follow no single spacing, so indexes past this point cannot be derived from the region
        /// formulas above.
        /// </summary>
        [Description("hh_mic_man.png")]
        MicMan,

        [Description("hh_speaker_and_mic.png")]
        SpeakerAndMic,

        /// <summary>
        /// From here each step has a base image, closed and open images, and alt versions. Step 1
        /// has no ClosedAlt, so its group has four members and the others have five: Step1 is 32,
        /// Step2 36, Step3 41, Step4 46 and Step5 51. The base file uses the plural
        /// "hh_steps_&lt;n&gt;.png" and the rest use "hh_step_&lt;n&gt;_...".
        /// </summary>
        [Description("hh_steps_1.png")]
        Step1,

        [Description("hh_step_1_closed.png")]
        Step1Closed,

        [Description("hh_step_1_open.png")]
        Step1Open,

        [Description("hh_step_1_open_alt.png")]
        Step1OpenAlt,

        [Description("hh_steps_2.png")]
        Step2,

        [Description("hh_step_2_closed.png")]
        Step2Closed,

        [Description("hh_step_2_closed_alt.png")]
        Step2ClosedAlt,

        [Description("hh_step_2_open.png")]
        Step2Open,

        [Description("hh_step_2_open_alt.png")]
        Step2OpenAlt,

        [Description("hh_steps_3.png")]
        Step3,

        [Description("hh_step_3_closed.png")]
        Step3Closed,

        [Description("hh_step_3_closed_alt.png")]
        Step3ClosedAlt,

        [Description("hh_step_3_open.png")]
        Step3Open,

        [Description("hh_step_3_open_alt.png")]
        Step3OpenAlt,

        [Description("hh_steps_4.png")]
        Step4,

        [Description("hh_step_4_closed.png")]
        Step4Closed,

        [Description("hh_step_4_closed_alt.png")]
        Step4ClosedAlt,

        [Description("hh_step_4_open.png")]
        Step4Open,

        [Description("hh_step_4_open_alt.png")]
        Step4OpenAlt,

        [Description("hh_steps_5.png")]
        Step5,

        [Description("hh_step_5_closed.png")]
        Step5Closed,

        [Description("hh_step_5_closed_alt.png")]
        Step5ClosedAlt,

        [Description("hh_step_5_open.png")]
        Step5Open,

        [Description("hh_step_5_open_alt.png")]
        Step5OpenAlt,

        /// <summary>
        /// These play images run in name order rather than step order (StepFivePlay 56,
        /// StepFourPlay 57, StepOnePlay 58), with StepOnePlayedIndicator and StepTwo mixed in, so
        /// no formula turns a step number into one of them.
        /// </summary>
        [Description("hh_step_five_play.png")]
        StepFivePlay,

        [Description("hh_step_four_play.png")]
        StepFourPlay,

        [Description("hh_step_one_play.png")]
        StepOnePlay,

        [Description("hh_step_one_played_indicator.png")]
        StepOnePlayedIndicator,

        [Description("hh_step_three_play.png")]
        StepThreePlay,

        [Description("hh_step_two.png")]
        StepTwo,

        [Description("hh_step_two_play.png")]
        StepTwoPlay,

        [Description("hh_white_circle_mic.png")]
        WhiteCircleMic,

        [Description("hh_white_man.png")]
        WhiteMan,

        [Description("hh_white_step_four.png")]
        WhiteStepFour
    }

    public enum HarmonySelectPart
    {
        [Description("hh_select_part_icon.png")]
        SelectPartIcon,
    }

    /// <summary>
    /// The disabled menu images at 0 to 2 and the enabled ones at 3 to 5 list practice, navigate
    /// and edit in the same order. An enabled image therefore sits three places after its disabled
    /// form, and the two files differ only by "_disabled".
    /// </summary>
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

        /// <summary>
        /// Mic and MicActive, then WizardActive and WizardUploading, follow the menu images as two
        /// separate pairs and take the values 6 to 9.
        /// </summary>
        [Description("hh_mic.png")]
        Mic,

        [Description("hh_mic_active.png")]
        MicActive,

        [Description("hh_wizard_active.png")]
        WizardActive,

        [Description("hh_wizard_uploading.png")]
        WizardUploading
    }

    /// <summary>
    /// OutOfFocus to TooFarAway use "hh_scan_tip_&lt;tip&gt;.png", while GoodScanTipLogo, Flat and
    /// TiltedLeft use other stems, so the file name cannot be built from the member name.
    /// </summary>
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

        [Description("hh_flat.png")]
        Flat,

        [Description("hh_tilted_left.png")]
        TiltedLeft
    }

    /// <summary>
    /// Values are ".json" files rather than images, and the member names do not follow them:
    /// PracticeTipsAnimation holds "mainanimationtest.json" and PracticeTipsCopy holds
    /// "copytext.json", while hand and phone_prop repeat their files' base names.
    /// </summary>
    public enum HarmonyAnimations
    {
        [Description("scan_and_play_tips_v2.json")]
        ScanTipsAnimation,

        [Description("mainanimationtest.json")]
        PracticeTipsAnimation,

        [Description("copytext.json")]
        PracticeTipsCopy,

        [Description("background_animation_home.json")]
        BackgroundAnimationHome,

        [Description("hand.json")]
        hand,

        [Description("phone_prop.json")]
        phone_prop
    }

    /// <summary>
    /// Sizes are stored as strings, "18" down to "11", and must be parsed to numbers; the last two
    /// use the "file.ttf#Family Name" form, naming the font file and the family inside it.
    /// </summary>
    public enum HarmonyFontStandards
    {
        /// <summary>
        /// The sizes run "18", "17", "16", "14", "13", "12", "11" with no "15". Later members
        /// repeat them under other names: Title and big are both "18", and FontSizeSmall is "12".
        /// </summary>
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

        /// <summary>
        /// A size parser given this value fails; int.Parse on a "file.ttf#Family" string throws
        /// FormatException. From BodyCopyMobile onward, sizes and families are interleaved, so a
        /// caller has to know which kind a member holds before using it.
        /// </summary>
        [Description("Montserrat-Regular.ttf#Montserrat Regular")]
        HarmonyFontFamilyMontserat,

        [Description("Montserrat-SemiBold.ttf#Montserrat SemiBold")]
        HarmonyFontFamilyMontseratBold,

        [Description("14")]
        BodyCopyMobile,

        [Description("14")]
        BodyText,

        [Description("Montserrat-Bold.ttf#Montserrat Bold")]
        Bold,

        [Description("BrunoAceSC-Regular.ttf#Bruno Ace SC")]
        BrunoAceSC,

        [Description("Montserrat-Bold.ttf#Montserrat Bold")]
        FontFamilyBold,

        [Description("12")]
        FontSizeSmall,

        [Description("Montserrat-SemiBold.ttf#Montserrat SemiBold")]
        HighlightedText,

        [Description("17")]
        LargeText,

        [Description("14")]
        LinkText,

        [Description("16")]
        Medium,

        [Description("Montserrat-Medium.ttf#Montserrat Medium")]
        MediumText,

        [Description("16")]
        PoetsenPage,

        [Description("16")]
        PrimarySize,

        /// <summary>
        /// Quicksand holds the size "16", not a font file; the file#family value for that name is
        /// on QuicksandSemibold.
        /// </summary>
        [Description("16")]
        Quicksand,

        [Description("Quicksand-SemiBold.ttf#Quicksand SemiBold")]
        QuicksandSemibold,

        [Description("Roboto-Black.ttf#Roboto Black")]
        RobotoBlack,

        [Description("Montserrat-SemiBold.ttf#Montserrat SemiBold")]
        SemiBoldFont,

        [Description("17")]
        SubHeadingFontSize,

        [Description("18")]
        Title,

        [Description("PoetsenOne-Regular.ttf#Poetsen One")]
        WigglyText,

        [Description("18")]
        big
    }

    public enum HarmonyButtonStandards
    {
        /// <summary>
        /// The radius is the enum's numeric value, not a Description, so reading it means casting
        /// to int, which gives 10.
        /// </summary>
        ButtonCornerRadius = 10
    }


    /// <summary>
    /// The two sign-up tracker images are OrangeTracker 0 and BindingLine 1, and the general
    /// tracker images continue in the same enum from BlueDot at 2.
    /// </summary>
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

        [Description("hh_dot_empty.png")]
        DotEmpty,

        [Description("hh_field_line.png")]
        FieldLine,

        [Description("hh_ios_first_dot.png")]
        IosFirstDot,

        [Description("hh_ios_second_dot.png")]
        IosSecondDot,

        [Description("hh_nav_white_not_selected.png")]
        NavWhiteNotSelected,

        [Description("hh_nav_white_not_selected_light.png")]
        NavWhiteNotSelectedLight,

        [Description("hh_single_tip.png")]
        SingleTip,

        [Description("hh_tracker_line.png")]
        TrackerLine
    }

    /// <summary>
    /// ReviewPlay is 0 and ReviewStop is 1, two images that share the "hh_review_" stem.
    /// </summary>
    public enum PhotoReviewImages
    {
        [Description("hh_review_play.png")]
        ReviewPlay,

        [Description("hh_review_stop.png")]
        ReviewStop,
    }
    #endregion
}
