/*
 * Ending-banner callbacks: click, failure with NPResult, dismissal, and a separate exit event.
 */
using System;

namespace WELVIVIK
{
    public interface INPEndingBannerListener
    {
        void OnEndingBannerClick(String landInfo);
        void OnEndingBannerFailed(NPResult npResult);
        void OnEndingBannerDismiss();
        void OnEndingBannerExit();
    }
}
