using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Live;

using AgeCalculatorPro.Views;

namespace AgeCalculatorPro
{
	public partial class App : Application
	{
		public App()
		{
            LiveReload.Init();

            // Loads the shared colours and styles from App.xaml; it must run before MainPage is
            // built, because pages look these resources up when they are created.
            InitializeComponent();

            //To check if the Application Properties has the key "ID" which is added since the app was
            //launched the first time or not. If false then save default values to the Application Properties.
            bool propertyExists = Application.Current.Properties.ContainsKey("ID");

            if (!propertyExists)
            {
                // "ID" marks first launch; other keys are written only when it is absent, so user
                // changes survive restarts.
                Application.Current.Properties["ID"] = "1";
                Application.Current.Properties["DateFormat"] = "dd/MM/yyyy";
                Application.Current.Properties["TimeFormat"] = "hh:mm tt";
                Application.Current.Properties["SaveDate"] = "0";
                Application.Current.Properties["SavedDate"] = "";
                Application.Current.Properties["SavedTime"] = "";
                Application.Current.Properties["SavedDateFormat"] = "";
                Application.Current.Properties["SavedTimeFormat"] = "";
                Application.Current.SavePropertiesAsync();
            }

            // Created after the defaults, so the page can read DateFormat and TimeFormat on its
            // first start.
            MainPage = new MainPage();
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
	}
}
