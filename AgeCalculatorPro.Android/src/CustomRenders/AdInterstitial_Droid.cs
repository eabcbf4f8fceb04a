/*
 * Android implementation of IAdInterstitial, registered with the Xamarin.Forms dependency service.
 * It holds one interstitial ad, requests it when constructed, and requests a fresh one after every
 * show call.
 */
using Android.App;
using Android.Gms.Ads;
using AgeCalculatorPro.Droid.CustomRenders;
using AgeCalculatorPro.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AdInterstitial_Droid))]
namespace AgeCalculatorPro.Droid.CustomRenders
{
    public class AdInterstitial_Droid : IAdInterstitial
    {
        InterstitialAd interstitialAd;
        public AdInterstitial_Droid()
        {
            interstitialAd = new InterstitialAd(Application.Context);
            interstitialAd.AdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
            LoadAd();
        }

        private void LoadAd()
        {
            AdRequest.Builder adRequestBuilder = new AdRequest.Builder();
            interstitialAd.LoadAd(adRequestBuilder.Build());
        }
        public void ShowAd()
        {
            // If no ad has finished loading, nothing is shown, but a new load is still requested
            // below.
            if (interstitialAd.IsLoaded)
            {
                interstitialAd.Show();
            }
            LoadAd();
        }
    }
}
