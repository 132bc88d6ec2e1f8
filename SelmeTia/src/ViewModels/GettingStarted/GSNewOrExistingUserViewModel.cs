/*
 * Onboarding header screen that, each time it appears, shows a fixed notice with two buttons and
 * sends null to the body and bottom views. The first button opens a migration web page in the
 * system's preferred browser. The second opens the account login route and hands its string result
 * to CompletionSource when that route runs to completion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using SelmeTia.DI;
using SelmeTia.ViewModels.AbstractViewModels;
using SelmeTia.ViewModels.ViewModelItems;
using Image = SelmeTia.ViewModels.ViewModelItems.Image;
using Size = System.Drawing.Size;
using Xamarin.Essentials;

namespace SelmeTia.ViewModels.GettingStarted
{
    public class GSNewOrExistingUserViewModel : AbstractHeaderViewModel
    {
        /// <summary>
        /// Set by the caller. It is completed only after a successful login route, and the
        /// null-conditional call skips it when unset.
        /// </summary>
        public TaskCompletionSource<string> CompletionSource;

        /// <summary>
        /// Resolved from the global Autofac scope on every access rather than held in a field.
        /// </summary>
        private static Util.IDeviceInfo DeviceInfo
        {
            get { return Container.GlobalLifetimeScope.Resolve<Util.IDeviceInfo>(); }
        }

        public override void WillAppear(Interfaces.IHeaderListViewDataSource dataSource,
            Interfaces.IViewDelegate viewDelegate, Util.IDialogHandler dialogHandler, Interfaces.IRouter router)
        {
            base.WillAppear(dataSource, viewDelegate, dialogHandler, router);
            // The view is rebuilt each time the screen appears, so the background, the analytics
            // event and the items are set again.
            SetupView();
        }

        List<ViewItem> SetupView()
        {
            ViewDelegate.UpdateBackground("adults_arms_around_couple");
            var migrateUrl = "https://www.medicine-app.example/overstappen-naar-de-nieuwe-app/?utm_source=app_v1&utm_medium=app&utm_campaign=migrationUrl";
            Util.AnalyticsLogger.OnboardingBLOCKEDView();

            var viewModels = new List<ViewItem>
            {
                new ViewItem(ViewTypes.Spacer, new Spacer(0, 300)),
                new ViewItem(ViewTypes.Spacer, new Spacer(100, 0)),
                new ViewItem(ViewTypes.Text, new Text("Let op!", SelmeTiaTextStyle.Title())),
                new ViewItem(ViewTypes.Text, new Text("Deze app is alleen te gebruiken voor bestaande gebruikers. SelmeTia heeft 2 jaar geleden een nieuwe app ontwikkeld. Deze app is sneller, veiliger en te gebruiken op meerdere apparaten tegelijk. Daarnaast heeft de nieuwe app betere medicijnwekkers, een nieuwere medicijndatabase en nog veel meer. Klik op 'overstappen' voor meer informatie over onze overstaphulp en probeer de nieuwe app vandaag nog uit.",
                    SelmeTiaTextStyle.BodyStyle(centered: true))),
                new ViewItem(ViewTypes.Spacer, new Spacer(40, 0)),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(   
                   "Overstappen", async () =>
                   {
                       // Any failure to open the browser is swallowed, so the tap has no visible
                       // effect on error.
                       try
                       {
                           await Browser.OpenAsync(migrateUrl, BrowserLaunchMode.SystemPreferred);
                       }
                       catch (Exception)
                       {
                           //ignore
                       }
                   })),
                new ViewItem(ViewTypes.ButtonFlatInverted, new Button(   
                    "Toch inloggen",
                    () =>
                    {
                        Router.OpenPath(Util.PathOptions.AccountLogin)
                                .ContinueWith(t =>
                                {
                                    // A faulted or canceled login leaves CompletionSource pending.
                                    if (t.Status == TaskStatus.RanToCompletion)
                                        CompletionSource?.TrySetResult(t.Result);
                                });
                    })),
            };
            
            DataSource?.UpdateHeaderView(viewModels);
            DataSource?.UpdateView(null);
            DataSource?.UpdateBottomView(null);
            // Returns the same list it handed to the header view.
            return viewModels;
        }

        private void disableNewUser()
        {
        }

        /// <summary>
        /// Normal-sized devices get the image at its default size; other sizes get a fixed 120 by
        /// 240 size.
        /// </summary>
        private ViewItem SizedSelmeTiaLogo()
        {
            if (DeviceInfo.Size == Util.DeviceInfo.UISize.Normal)
                return new ViewItem(ViewTypes.Image, new Image("SelmeTiaSnake", SelmeTiaColor.White));
            return new ViewItem(ViewTypes.Image, new Image("SelmeTiaSnake", SelmeTiaColor.White, new Size(120, 240)));
        }
    }
}
