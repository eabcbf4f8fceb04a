// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts
// a Xamarin.Forms Application and shows its page alerts (DisplayAlert) as Android alert dialogs.
using Xamarin.Forms.Internals;
using AlertDialog = Android.App.AlertDialog;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		/// <summary>
		/// Only sets the application and listens for alerts; the Xamarin.Forms LoadApplication also
		/// renders the main page into the activity.
		/// </summary>
		protected void LoadApplication(Application application)
		{
			Application.SetCurrentApplication(application ?? throw new System.ArgumentNullException(nameof(application)));
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlertRequested);
		}

		protected override void OnDestroy()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			base.OnDestroy();
		}

		void OnAlertRequested(Page sender, AlertArguments arguments)
		{
			var builder = new AlertDialog.Builder(this).SetTitle(arguments.Title).SetMessage(arguments.Message);
			if (arguments.Accept != null)
				builder.SetPositiveButton(arguments.Accept, (s, e) => arguments.SetResult(true));
			builder.SetNegativeButton(arguments.Cancel, (s, e) => arguments.SetResult(false));
			var dialog = builder.Create();
			dialog.CancelEvent += (s, e) => arguments.SetResult(false);
			dialog.Show();
		}
	}
}
