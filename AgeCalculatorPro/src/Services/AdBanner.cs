/*
 * View that carries an ad size and ad unit id, filled with the accent color by its constructor.
 */
using Xamarin.Forms;

namespace AgeCalculatorPro.Services
{
    public class AdBanner : View
    {
        public enum Sizes
        {
            /// <summary>
            /// Being 0, this is the value an unset Size holds.
            /// </summary>
            Standardbanner = 0,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        }
        public Sizes Size { get; set; }
        public string AdControlUnitId { get; set; }
        public AdBanner()
        {
            base.BackgroundColor = Color.Accent;
        }
    }
}
