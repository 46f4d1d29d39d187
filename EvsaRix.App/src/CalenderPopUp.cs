using System;
using System.Globalization;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using EvsaRix.App.CustomControls;
using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Enums;
using EvsaRix.Models.Session;

namespace EvsaRix.App
{
    /// <summary>
    /// The date-of-birth picker. It opens on the Year view (pages of 12 years), then Month, then
    /// the day grid (Normal). Tapping a day stores it in SessionUser.DOB and closes the popup;
    /// Cancel closes it and leaves DOB as it was. No date after today can be chosen.
    /// </summary>
    public class CalenderPopUp : PopupPage
    {
        private DateTypeEnum dateType = DateTypeEnum.Year;
        private DateTime minDate, maxDate;
        private int yearPageStart, year, month, startDay;
        private Label lblTitle = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
        private Button btnPrevious = new Button { Text = "<" };
        private Button btnNext = new Button { Text = ">" };
        private Grid calendarGrid = new Grid { RowSpacing = 2, ColumnSpacing = 2 };

        public CalenderPopUp()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            CloseWhenBackgroundIsClicked = true;
            lblTitle.FontSize = UIHelper.FontSizeScaleConverter(18);
            lblTitle.TextColor = Color.FromHex(HarmonyStandards.HarmonyTitleBlue.DescriptionAttribute());
            btnPrevious.Clicked += (s, e) => Page(-1);
            btnNext.Clicked += (s, e) => Page(1);
            var btnCancel = new Button { Text = "Cancel", TextColor = Color.FromHex(HarmonyStandards.HarmonyCancelBtn.DescriptionAttribute()) };
            btnCancel.Clicked += async (s, e) => await PopupNavigation.Instance.PopAsync();

            Content = new StackLayout
            {
                Margin = new Thickness(20, 40),
                Padding = 10,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyBackgroundColor.DescriptionAttribute()),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnPrevious, lblTitle, btnNext } },
                    calendarGrid,
                    btnCancel
                }
            };
            Redraw(CustomCalandarChanges.All);
        }

        /// <summary>
        /// MaxMin sets the allowed range (up to today), StartDate the year page that holds the
        /// current DOB (or today), StartDay the weekday column of the 1st for the day grid.
        /// </summary>
        private void Redraw(CustomCalandarChanges changes)
        {
            if (changes.HasFlag(CustomCalandarChanges.MaxMin))
            {
                maxDate = DateTime.Today;
                minDate = new DateTime(1900, 1, 1);
            }
            if (changes.HasFlag(CustomCalandarChanges.StartDate))
            {
                DateTime dob = SessionHandler.Use<SessionUser>().DOB;
                int startYear = dob >= minDate && dob <= maxDate ? dob.Year : maxDate.Year;
                yearPageStart = maxDate.Year - 11 - 12 * ((maxDate.Year - startYear) / 12);
            }
            if (changes.HasFlag(CustomCalandarChanges.StartDay) && dateType == DateTypeEnum.Normal)
                startDay = (int)new DateTime(year, month, 1).DayOfWeek;

            calendarGrid.Children.Clear();
            if (dateType == DateTypeEnum.Year)
            {
                lblTitle.Text = yearPageStart + " - " + (yearPageStart + 11);
                btnPrevious.IsVisible = yearPageStart > minDate.Year;
                btnNext.IsVisible = yearPageStart + 12 <= maxDate.Year;
                for (int i = 0; i < 12; i++)
                    AddCell((yearPageStart + i).ToString(), i % 3, i / 3, yearPageStart + i >= minDate.Year && yearPageStart + i <= maxDate.Year, yearPageStart + i);
            }
            else if (dateType == DateTypeEnum.Month)
            {
                lblTitle.Text = year.ToString();
                btnPrevious.IsVisible = year > minDate.Year;
                btnNext.IsVisible = year < maxDate.Year;
                for (int i = 0; i < 12; i++)
                    AddCell(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(i + 1), i % 3, i / 3, new DateTime(year, i + 1, 1) <= maxDate, i + 1);
            }
            else
            {
                lblTitle.Text = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month) + " " + year;
                btnPrevious.IsVisible = new DateTime(year, month, 1) > minDate;
                btnNext.IsVisible = new DateTime(year, month, 1).AddMonths(1) <= maxDate;
                for (int i = 0; i < 7; i++)
                    calendarGrid.Children.Add(new Label { Text = CultureInfo.CurrentCulture.DateTimeFormat.GetShortestDayName((DayOfWeek)i), HorizontalTextAlignment = TextAlignment.Center, FontSize = UIHelper.FontSizeScaleConverter(12), TextColor = Color.FromHex(HarmonyStandards.HarmonyLightGrey.DescriptionAttribute()) }, i, 0);
                for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
                    AddCell(day.ToString(), (startDay + day - 1) % 7, 1 + (startDay + day - 1) / 7, new DateTime(year, month, day) <= maxDate, day);
            }
        }

        /// <summary>
        /// A year, month or day outside the allowed range gets no button, so it cannot be chosen.
        /// </summary>
        private void AddCell(string text, int column, int row, bool allowed, int value)
        {
            if (!allowed)
                return;
            var cell = new Button
            {
                Text = text,
                FontSize = UIHelper.FontSizeScaleConverter(14),
                TextColor = Color.FromHex(HarmonyStandards.HarmonyTitleBlue.DescriptionAttribute()),
                BackgroundColor = Color.FromHex(HarmonyStandards.HarmonyGridBackgroundColour.DescriptionAttribute())
            };
            cell.Clicked += (s, e) => Choose(value);
            calendarGrid.Children.Add(cell, column, row);
        }

        /// <summary>
        /// A year opens the Month view, a month opens the day grid, and a day is stored in the
        /// session DOB before the popup closes.
        /// </summary>
        private async void Choose(int value)
        {
            if (dateType == DateTypeEnum.Year)
            {
                year = value;
                dateType = DateTypeEnum.Month;
                Redraw(0);
            }
            else if (dateType == DateTypeEnum.Month)
            {
                month = value;
                dateType = DateTypeEnum.Normal;
                Redraw(CustomCalandarChanges.StartDay);
            }
            else
            {
                SessionHandler.Use<SessionUser>().DOB = new DateTime(year, month, value);
                await PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// The previous/next buttons move by 12 years, one year or one month, as the view shows.
        /// </summary>
        private void Page(int direction)
        {
            if (dateType == DateTypeEnum.Year)
                yearPageStart += 12 * direction;
            else if (dateType == DateTypeEnum.Month)
                year += direction;
            else
            {
                DateTime shown = new DateTime(year, month, 1).AddMonths(direction);
                year = shown.Year;
                month = shown.Month;
            }
            Redraw(CustomCalandarChanges.StartDay);
        }
    }
}
