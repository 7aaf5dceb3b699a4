/*
 * Banner event callbacks: click with landInfo, failure with NPResult, and dismissal.
 */
namespace WELVIVIK
{
    public interface INPBannerListener
    {
        void OnBannerClick(string landInfo);
        void OnBannerFailed(NPResult npResult);
        void OnBannerDismiss();
    }
}
