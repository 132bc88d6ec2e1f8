/*
 * Holds a title and message for a pharmacy service header and turns them into a yellow warning bar
 * view item; tapping its link, like calling NavigateWithRouter, asks the router to open the fixed
 * LinkUrl.
 */
using SelmeTia.LocalCodeDelegates;
using SelmeTia.Services.Account;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.ViewModels.PharmacyService
{
    public class PharmacyServiceHeaderViewModel
    {
        private readonly string _title;
        private readonly string _message;
        private readonly IRouter _router;

        /// <summary>
        /// Chains to the router-only constructor first, then sets the text; with that constructor
        /// alone, Title and Message stay null.
        /// </summary>
        public PharmacyServiceHeaderViewModel(string title, string message, IRouter router) : this(router)
        {
            _title = title;
            _message = message;
        }

        public PharmacyServiceHeaderViewModel(IRouter router)
        {
            _router = router;
        }

        public string Message => _message;

        public string Title => _title;

        /// <summary>
        /// Builds a fresh ViewItem on every read.
        /// </summary>
        public ViewItem WarningViewItem => new ViewItem(ViewTypes.WarningBar, new WarningBar(
            imageName: "baseline_warning_black_24",
            title: this.Title,
            message: this.Message,
            linkTitle: LinkTitle,
            onTap: () => _router?.OpenUri(LinkUrl), WarningBarStyle.Yellow));

        public void NavigateWithRouter()
        {
            // Does nothing when the view model was built without a router.
            _router?.OpenUri(PharmacyServiceHeaderViewModel.LinkUrl);
        }
        public static string LinkTitle => "Meer informatie";
        public static string LinkUrl => "https://vendor-site.example/meld-aan-voor-de-apotheek/";
    }
}
