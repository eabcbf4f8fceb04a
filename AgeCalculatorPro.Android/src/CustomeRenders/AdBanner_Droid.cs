/*
 * Renders the shared AdBanner view on Android as a Google Mobile Ads AdView. When the renderer
 * first receives an element, it maps the element's Size to an ad size and takes the ad unit id
 * from the element. It then starts an ad request and installs the AdView as the native control.
 * The AdView is built from the base renderer's Context, not from the stored field.
 */
using Android.Content;
using Android.Gms.Ads;
using AgeCalculatorPro.Droid.CustomeRenders;
using AgeCalculatorPro.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AdBanner), typeof(AdBanner_Droid))]
namespace AgeCalculatorPro.Droid.CustomeRenders
{
    public class AdBanner_Droid : ViewRenderer
    {
        private Context context;
        public AdBanner_Droid(Context _context):base(_context)
        {
            context = _context;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                var AdControl = new AdView(base.Context);
                // Each named size maps to the matching AdSize, and SmartBannerPortrait maps to
                // SmartBanner. Any other value falls back to the standard banner.
                switch (((AdBanner)Element).Size)
                {
                    case AdBanner.Sizes.Standardbanner:
                        AdControl.AdSize = AdSize.Banner;
                        break;
                    case AdBanner.Sizes.LargeBanner:
                        AdControl.AdSize = AdSize.LargeBanner;
                        break;
                    case AdBanner.Sizes.MediumRectangle:
                        AdControl.AdSize = AdSize.MediumRectangle;
                        break;
                    case AdBanner.Sizes.FullBanner:
                        AdControl.AdSize = AdSize.FullBanner;
                        break;
                    case AdBanner.Sizes.Leaderboard:
                        AdControl.AdSize = AdSize.Leaderboard;
                        break;
                    case AdBanner.Sizes.SmartBannerPortrait:
                        AdControl.AdSize = AdSize.SmartBanner;
                        break;
                    default:
                        AdControl.AdSize = AdSize.Banner;
                        break;
                }
                AdControl.AdUnitId = ((AdBanner)Element).AdControlUnitId;
                AdRequest.Builder requestbuilder = new AdRequest.Builder();
                // The ad request starts before SetNativeControl places the view into the
                // renderer's layout.
                AdControl.LoadAd(requestbuilder.Build());
                SetNativeControl(AdControl);
            }
        }
    }
}
