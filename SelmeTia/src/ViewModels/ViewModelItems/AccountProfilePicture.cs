/*
 * Holds the data for a profile picture block: title and description texts, a photo with an
 * optional overlay, an optional button, and tap actions for the button and the photo. The private
 * constructor wraps title and description in Text with the default style. Two factories fill it
 * in, one for a signed-in user and one for an anonymous visitor, who gets a fixed gray image, a
 * login button and no title.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class AccountProfilePicture
    {
        public readonly Text Title;
        public readonly Text Description;
        public readonly string PhotoBackground;
        public readonly string PhotoOverlay;
        public readonly string ButtonTitle;
        public readonly Action ButtonTapAction;
        public readonly Action PhotoTapAction;

        private AccountProfilePicture(string title, string description, string photoBackground, string photoOverlay, string buttonTitle, Action buttonTapAction, Action photoTapAction)
        {
            Title = new Text(title);
            Description = new Text(description);
            PhotoBackground = photoBackground;
            PhotoOverlay = photoOverlay;
            ButtonTitle = buttonTitle;
            ButtonTapAction = buttonTapAction;
            PhotoTapAction = photoTapAction;
        }

        public static AccountProfilePicture ForUser(string name, string email, string photo, Action photoAction)
        {
            // Without a photo, the overlay shows the name's first character, taken through
            // UnicodeSafeFirstCharacter; with a photo there is no overlay. The user variant has no
            // button.
            var photoOverlay = photo == null ? name.UnicodeSafeFirstCharacter() : null;
            return new AccountProfilePicture(name, email, photo, photoOverlay, null, null, photoAction);
        }

        public static AccountProfilePicture ForAnonymous(Action loginAction)
        {
            return new AccountProfilePicture(null,
                ProfileResources.ProfileAccountPuctureLoggedOutDescription,
                "baseline_account_circle_gray_76",
                null,
                ProfileResources.ProfileAccountPictureLoginButtonCaption,
                loginAction,
                null);
        }
    }
}
