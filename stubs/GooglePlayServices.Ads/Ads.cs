// Stands in for Xamarin.GooglePlayServices.Ads (Android.Gms.Ads): banner views, interstitials, ad
// requests and sizes. Nothing is fetched: each load and show is recorded on the object and
// written to the trace as a line "ad: ...".
using System;
using System.Diagnostics;
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
	public sealed class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50, "BANNER");
		public static readonly AdSize LargeBanner = new AdSize(320, 100, "LARGE_BANNER");
		public static readonly AdSize MediumRectangle = new AdSize(300, 250, "MEDIUM_RECTANGLE");
		public static readonly AdSize FullBanner = new AdSize(468, 60, "FULL_BANNER");
		public static readonly AdSize Leaderboard = new AdSize(728, 90, "LEADERBOARD");
		/// <summary>Full screen width; the height follows the screen (-1 and -2 as in the SDK).</summary>
		public static readonly AdSize SmartBanner = new AdSize(-1, -2, "SMART_BANNER");

		readonly string name;

		AdSize(int width, int height, string name)
		{
			Width = width;
			Height = height;
			this.name = name;
		}

		public int Width { get; }
		public int Height { get; }

		public override string ToString() => Width > 0 ? $"{name} {Width}x{Height}" : name;
	}

	public sealed class AdRequest
	{
		AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdView : ViewGroup
	{
		public AdView(Context context) : base(context)
		{
		}

		public AdSize AdSize { get; set; }
		public string AdUnitId { get; set; }
		public bool IsLoaded { get; private set; }

		public void LoadAd(AdRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			if (AdSize == null || string.IsNullOrEmpty(AdUnitId))
				throw new InvalidOperationException("The ad size and ad unit ID must be set before loadAd is called.");
			IsLoaded = true;
			Trace.WriteLine($"ad: banner {AdSize} {AdUnitId} loaded");
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(Context context)
		{
		}

		public string AdUnitId { get; set; }
		public bool IsLoaded { get; private set; }

		public void LoadAd(AdRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			if (string.IsNullOrEmpty(AdUnitId))
				throw new InvalidOperationException("The ad unit ID must be set on InterstitialAd before loadAd is called.");
			IsLoaded = true;
			Trace.WriteLine($"ad: interstitial {AdUnitId} loaded");
		}

		/// <summary>Shows the loaded ad; a shown ad is used up, so it is no longer loaded.</summary>
		public void Show()
		{
			if (!IsLoaded) {
				Trace.WriteLine($"ad: interstitial {AdUnitId} not ready");
				return;
			}
			IsLoaded = false;
			Trace.WriteLine($"ad: interstitial {AdUnitId} shown");
		}
	}
}
