namespace AgeCalculatorPro.Services
{
    /// <summary>
    /// The full-screen ad, implemented by the platform head and found through DependencyService.
    /// </summary>
    public interface IAdInterstitial
    {
        void ShowAd();
    }
}
