using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgeCalculatorPro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Null when the application's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void as an event handler, so any exception here would otherwise go unobserved.
        /// </summary>
        async void Menu_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button button = (Button)sender;

                // Any unmatched text keeps 0, so an unknown button opens the Age calculator.
                int id = 0; // Default to the Age calculator

                // Routing keys on the button's visible text, upper-cased, so a case is only hit if
                // it equals the XAML Text in capitals; renaming or translating a button without
                // updating its case silently falls to the default.
                switch (button.Text.ToUpper())
                {
                    case "AGE CALCULATOR":
                        id = 0;
                        break;
                    case "DATE TO DATE CALCULATOR":
                        id = 1;
                        break;
                    case "ADD/SUBTRACT FROM A DATE":
                        id = 2;
                        break;
                    case "WORKING DAYS CALCULATOR":
                        id = 3;
                        break;
                    case "WEEKDAY CALCULATOR":
                        id = 4;
                        break;
                    case "DAYS COUNTDOWN":
                        id = 5;
                        break;
                    case "LEAP YEAR CALCULATOR":
                        id = 6;
                        break;
                    case "TIME CALCULATOR":
                        id = 7;
                        break;
                    case "WEEK NUMBER":
                        id = 8;
                        break;
                    case "CONTROL SETTINGS":
                        id = 9;
                        break;
                    case "RATE THIS APP":
                        id = 10;
                        break;
                    case "SHARE TO OTHERS":
                        id = 11;
                        break;
                    case "SEND FEEDBACK":
                        id = 12;
                        break;
                    case "DATES BY WEEK NUMBER":
                        id = 13;
                        break;
                    default:
                        break;
                }

                // Menu items are told apart only by these numbers, so an id must stay the same as
                // the one NavigateFromMenu expects for that page.
                await RootPage.NavigateFromMenu(id);
                RootPage.IsPresented = false; // Hides the MENU page
            }
            catch { }
        }
    }
}
