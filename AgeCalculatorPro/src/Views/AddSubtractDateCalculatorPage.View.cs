/*
 * Builds the add/subtract-from-a-date page entirely in code, with no XAML. A toolbar offers
 * settings, share, rate and feedback. Below an ad banner comes a date row: a numeric entry, a
 * "..." button and a time picker, with a hidden date picker. Seven rows follow, from years down to
 * seconds, each pairing a switch and an "Add" label with a framed numeric entry. Calculate and
 * Clear buttons come next, then a framed result grid. Colors and styles are looked up from
 * application resources by key, and event handlers are attached as each control is created.
 */
using AgeCalculatorPro.CustomRenders;
using AgeCalculatorPro.Services;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace AgeCalculatorPro.Views
{
    public partial class AddSubtractDateCalculatorPage : ContentPage
    {
        #region  Private Member Variables
        private Label LabelDate;
        private DatePickerCtrl DatePickerDate;
        private Frame FrameDate;
        private BorderlessEntry EntryDate;
        private BorderlessTimePicker TimePickerDate;
        private Button ButtonDate;
        private Switch SwitchYears;
        private Label LabelYearsAddSubtract;
        private Frame FrameYear;
        private BorderlessEntry EntryYears;
        private Switch SwitchMonths;
        private Label LabelMonthsAddSubtract;
        private Frame FrameMonths;
        private BorderlessEntry EntryMonths;
        private Switch SwitchWeeks;
        private Label LabelWeeksAddSubtract;
        private Frame FrameWeeks;
        private BorderlessEntry EntryWeeks;
        private Switch SwitchDays;
        private Label LabelDaysAddSubtract;
        private Frame FrameDays;
        private BorderlessEntry EntryDays;
        private Switch SwitchHours;
        private Label LabelHoursAddSubtract;
        private Frame FrameHours;
        private BorderlessEntry EntryHours;
        private Switch SwitchMinutes;
        private Label LabelMinutesAddSubtract;
        private Frame FrameMinutes;
        private BorderlessEntry EntryMinutes;
        private Switch SwitchSeconds;
        private Label LabelSecondsAddSubtract;
        private Frame FrameSeconds;
        private BorderlessEntry EntrySeconds;
        private Button ButtonCalculate;
        private Button ButtonClear;
        private Label ResultSectionCaption;
        private Grid ResultGrid;
        /// <summary>
        /// Value labels for the result rows captioned New Date, New Time and New Day, in that
        /// order.
        /// </summary>
        private Label LabelResult1;
        private Label LabelResult2;
        private Label LabelResult3;
        #endregion

        #region  Public Properties
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates and adds the controls top to bottom, then sets the scroll view as the page
        /// content. Each row index given to AddInputRow must match one of the seven row definitions
        /// added to inputGrid.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Add/Subtract from a date";

            ToolbarItems.Add(new ToolbarItem { Text = "", Priority = 0, Order = ToolbarItemOrder.Primary });

            var settingItem = new ToolbarItem { Text = "Settings" };
            settingItem.Clicked += Setting_Clicked;
            settingItem.Priority = 1;
            settingItem.Order = ToolbarItemOrder.Secondary;
            ToolbarItems.Add(settingItem);

            var shareItem = new ToolbarItem { Text = "Share This" };
            shareItem.Clicked += ShareThis_Clicked;
            shareItem.Priority = 2;
            shareItem.Order = ToolbarItemOrder.Secondary;
            ToolbarItems.Add(shareItem);

            var rateItem = new ToolbarItem { Text = "Rate This" };
            rateItem.Clicked += RateThis_Clicked;
            rateItem.Priority = 3;
            rateItem.Order = ToolbarItemOrder.Secondary;
            ToolbarItems.Add(rateItem);

            var feedbackItem = new ToolbarItem { Text = "Feedback" };
            feedbackItem.Clicked += Feedback_Clicked;
            feedbackItem.Priority = 4;
            feedbackItem.Order = ToolbarItemOrder.Secondary;
            ToolbarItems.Add(feedbackItem);

            var scrollView = new ScrollView();
            scrollView.BackgroundColor = (Color)GetStaticResource("AppBackColor");
            var mainLayout = new StackLayout();

            var adLayout = new StackLayout { Margin = new Thickness(0), Padding = new Thickness(0) };
            var adBanner = new AdBanner();
            adBanner.Size = AdBanner.Sizes.LargeBanner;
            adBanner.AdControlUnitId = "ca-app-pub-0000000000000000/0000000000";
            adBanner.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            adLayout.Children.Add(adBanner);
            mainLayout.Children.Add(adLayout);

            var inputSection = new StackLayout { Margin = new Thickness(0, -6, 0, 0) };
            inputSection.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            var inputLayout = new StackLayout { Margin = new Thickness(10), Spacing = 20 };

            LabelDate = new Label();
            Grid.SetRow(LabelDate, 0);
            Grid.SetColumn(LabelDate, 0);
            LabelDate.Text = "Date";
            LabelDate.Style = (Style)GetStaticResource("LabelInputCaptionStyle");
            inputLayout.Children.Add(LabelDate);

            DatePickerDate = new DatePickerCtrl();
            DatePickerDate.IsVisible = false;
            DatePickerDate.Unfocused += DatePickerDate_Unfocused;
            DatePickerDate.DateSelected += DatePickerDate_DateSelected;
            inputLayout.Children.Add(DatePickerDate);

            FrameDate = new Frame();
            FrameDate.Style = (Style)GetStaticResource("FrameInputStyle");
            var dateGrid = new Grid();
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            EntryDate = new BorderlessEntry();
            EntryDate.TextChanged += EntryDate_TextChanged;
            Grid.SetRow(EntryDate, 0);
            Grid.SetColumn(EntryDate, 0);
            EntryDate.Keyboard = Keyboard.Numeric;
            EntryDate.Style = (Style)GetStaticResource("BorderlessEntryStyle");
            dateGrid.Children.Add(EntryDate);

            TimePickerDate = new BorderlessTimePicker();
            TimePickerDate.PropertyChanged += TimePickerDate_PropertyChanged;
            Grid.SetRow(TimePickerDate, 0);
            Grid.SetColumn(TimePickerDate, 2);
            TimePickerDate.Style = (Style)GetStaticResource("ButtonCalendarStyle");
            TimePickerDate.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            dateGrid.Children.Add(TimePickerDate);

            ButtonDate = new Button();
            ButtonDate.Margin = new Thickness(0, 0, -5, 0);
            ButtonDate.Text = "...";
            Grid.SetRow(ButtonDate, 0);
            Grid.SetColumn(ButtonDate, 1);
            ButtonDate.Clicked += ButtonDate_Clicked;
            ButtonDate.Style = (Style)GetStaticResource("ButtonCalendarStyle");
            ButtonDate.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            dateGrid.Children.Add(ButtonDate);

            FrameDate.Content = dateGrid;
            inputLayout.Children.Add(FrameDate);

            var inputGrid = new Grid { HorizontalOptions = LayoutOptions.Start };
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int row = 0; row < 7; row++)
            {
                inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

            SwitchYears = new Switch();
            LabelYearsAddSubtract = new Label();
            FrameYear = new Frame();
            EntryYears = new BorderlessEntry();
            AddInputRow(inputGrid, 0, SwitchYears, SwitchYears_Toggled, LabelYearsAddSubtract, FrameYear, EntryYears, "Years");

            SwitchMonths = new Switch();
            LabelMonthsAddSubtract = new Label();
            LabelMonthsAddSubtract.TextColor = Color.White;
            FrameMonths = new Frame();
            EntryMonths = new BorderlessEntry();
            AddInputRow(inputGrid, 1, SwitchMonths, SwitchMonths_Toggled, LabelMonthsAddSubtract, FrameMonths, EntryMonths, "Months");

            SwitchWeeks = new Switch();
            LabelWeeksAddSubtract = new Label();
            FrameWeeks = new Frame();
            EntryWeeks = new BorderlessEntry();
            AddInputRow(inputGrid, 2, SwitchWeeks, SwitchWeeks_Toggled, LabelWeeksAddSubtract, FrameWeeks, EntryWeeks, "Weeks");
            Grid.SetColumn(EntryWeeks, 1);

            SwitchDays = new Switch();
            LabelDaysAddSubtract = new Label();
            FrameDays = new Frame();
            EntryDays = new BorderlessEntry();
            AddInputRow(inputGrid, 3, SwitchDays, SwitchDays_Toggled, LabelDaysAddSubtract, FrameDays, EntryDays, "Days");

            SwitchHours = new Switch();
            LabelHoursAddSubtract = new Label();
            FrameHours = new Frame();
            EntryHours = new BorderlessEntry();
            AddInputRow(inputGrid, 4, SwitchHours, SwitchHours_Toggled, LabelHoursAddSubtract, FrameHours, EntryHours, "Hours");

            SwitchMinutes = new Switch();
            LabelMinutesAddSubtract = new Label();
            FrameMinutes = new Frame();
            EntryMinutes = new BorderlessEntry();
            AddInputRow(inputGrid, 5, SwitchMinutes, SwitchMinutes_Toggled, LabelMinutesAddSubtract, FrameMinutes, EntryMinutes, "Minutes");

            SwitchSeconds = new Switch();
            LabelSecondsAddSubtract = new Label();
            FrameSeconds = new Frame();
            EntrySeconds = new BorderlessEntry();
            AddInputRow(inputGrid, 6, SwitchSeconds, SwitchSeconds_Toggled, LabelSecondsAddSubtract, FrameSeconds, EntrySeconds, "Seconds");

            inputLayout.Children.Add(inputGrid);

            var buttonGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

            ButtonCalculate = new Button();
            ButtonCalculate.Text = "Calculate";
            ButtonCalculate.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            ButtonCalculate.Clicked += ButtonCalculate_Clicked;
            Grid.SetColumn(ButtonCalculate, 0);
            ButtonCalculate.Style = (Style)GetStaticResource("ButtonStyle");
            buttonGrid.Children.Add(ButtonCalculate);

            ButtonClear = new Button();
            ButtonClear.Text = "Clear";
            ButtonClear.BackgroundColor = (Color)GetStaticResource("AddSubtractDatePageLightColor");
            ButtonClear.Clicked += ButtonClear_Clicked;
            Grid.SetColumn(ButtonClear, 1);
            ButtonClear.Style = (Style)GetStaticResource("ButtonStyle");
            buttonGrid.Children.Add(ButtonClear);

            inputLayout.Children.Add(buttonGrid);
            inputSection.Children.Add(inputLayout);
            mainLayout.Children.Add(inputSection);

            var resultLayout = new StackLayout { Margin = new Thickness(10), Spacing = 20 };

            ResultSectionCaption = new Label();
            ResultSectionCaption.Text = "Result:";
            ResultSectionCaption.Style = (Style)GetStaticResource("LabelCaptionStyle");
            resultLayout.Children.Add(ResultSectionCaption);

            ResultGrid = new Grid();
            ResultGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ResultGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var resultFrame = new Frame();
            Grid.SetRow(resultFrame, 0);
            Grid.SetColumn(resultFrame, 0);
            resultFrame.Style = (Style)GetStaticResource("FrameResultFullStyle");

            var resultDetailGrid = new Grid();
            resultDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            resultDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            resultDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AddResultCaption(resultDetailGrid, 0, "New Date");
            AddResultCaption(resultDetailGrid, 1, "New Time");
            AddResultCaption(resultDetailGrid, 2, "New Day");

            LabelResult1 = new Label();
            AddResultValue(resultDetailGrid, 0, LabelResult1);
            LabelResult2 = new Label();
            AddResultValue(resultDetailGrid, 1, LabelResult2);
            LabelResult3 = new Label();
            AddResultValue(resultDetailGrid, 2, LabelResult3);

            resultFrame.Content = resultDetailGrid;
            ResultGrid.Children.Add(resultFrame);
            resultLayout.Children.Add(ResultGrid);
            resultLayout.Children.Add(new Label());
            mainLayout.Children.Add(resultLayout);

            scrollView.Content = mainLayout;
            Content = scrollView;
        }

        /// <summary>
        /// Places one row of the unit grid across four columns: the switch in column 0, the
        /// add/subtract label in column 1, the framed entry in column 2 and the unit caption in
        /// column 3.
        /// </summary>
        private void AddInputRow(Grid grid, int row, Switch switchAddSubtract, EventHandler<ToggledEventArgs> toggled, Label labelAddSubtract, Frame frameInput, BorderlessEntry entryInput, string caption)
        {
            Grid.SetRow(switchAddSubtract, row);
            Grid.SetColumn(switchAddSubtract, 0);
            switchAddSubtract.Toggled += toggled;
            grid.Children.Add(switchAddSubtract);

            // Every row starts as "Add", before its switch has ever been toggled.
            labelAddSubtract.Text = "Add";
            Grid.SetRow(labelAddSubtract, row);
            Grid.SetColumn(labelAddSubtract, 1);
            labelAddSubtract.Margin = new Thickness(0);
            labelAddSubtract.VerticalOptions = LayoutOptions.Center;
            labelAddSubtract.Style = (Style)GetStaticResource("LabelInputCaptionStyle");
            grid.Children.Add(labelAddSubtract);

            Grid.SetRow(frameInput, row);
            Grid.SetColumn(frameInput, 2);
            frameInput.Style = (Style)GetStaticResource("FrameInputStyle");
            // All seven unit entries share the same TextChanged handler, so that handler receives
            // the changed entry as sender.
            entryInput.TextChanged += Entry_TextChanged;
            entryInput.Placeholder = caption;
            Grid.SetRow(entryInput, row);
            Grid.SetColumn(entryInput, 2);
            entryInput.Keyboard = Keyboard.Numeric;
            entryInput.Style = (Style)GetStaticResource("BorderlessEntryStyle");
            frameInput.Content = entryInput;
            grid.Children.Add(frameInput);

            var labelCaption = new Label();
            labelCaption.Text = caption;
            Grid.SetRow(labelCaption, row);
            Grid.SetColumn(labelCaption, 3);
            labelCaption.Margin = new Thickness(0);
            labelCaption.VerticalOptions = LayoutOptions.Center;
            labelCaption.Style = (Style)GetStaticResource("LabelInputCaptionStyle");
            grid.Children.Add(labelCaption);
        }

        /// <summary>
        /// Puts a caption in column 0 of the result grid, across the 20-unit gap column from its
        /// value in column 2.
        /// </summary>
        private void AddResultCaption(Grid grid, int row, string caption)
        {
            var labelCaption = new Label();
            labelCaption.Text = caption;
            Grid.SetRow(labelCaption, row);
            Grid.SetColumn(labelCaption, 0);
            labelCaption.Style = (Style)GetStaticResource("LabelResultLeftTextStyle");
            grid.Children.Add(labelCaption);
        }

        private void AddResultValue(Grid grid, int row, Label labelResult)
        {
            Grid.SetRow(labelResult, row);
            Grid.SetColumn(labelResult, 2);
            labelResult.Style = (Style)GetStaticResource("LabelResultRightTextStyle");
            grid.Children.Add(labelResult);
        }

        /// <summary>
        /// Uses the ResourceDictionary indexer, which throws KeyNotFoundException for an unknown
        /// key. A resource of the wrong type makes the caller's Color or Style cast throw
        /// InvalidCastException.
        /// </summary>
        private static object GetStaticResource(string key)
        {
            return Application.Current.Resources[key];
        }
        #endregion

        #region Public Methods
        #endregion
    }
}
