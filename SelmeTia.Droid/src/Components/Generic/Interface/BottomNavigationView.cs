/*
 * Extension method that uses Java reflection on the support library's BottomNavigationMenuView to
 * set its private shifting-mode flag. It then sets each item's shifting mode and refreshes the
 * menu.
 */
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using System;
using Android.Content;
using Android.Support.Design.Internal;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Generic.Interface
{
    public static class BottomNavigationViewHelper
    {
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            // Any exception, such as the field not existing, is swallowed and ends the method
            // silently.
            try
            {
                var menuView = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;
                // The first child is expected to be the menu view, and if it is not, nothing is
                // changed.
                if (menuView == null)
                {
                    return;
                }

                // This reads the private mShiftingMode field. Access is opened only for the write,
                // then restored, and the field handle is disposed.
                var shiftingMode = menuView.Class.GetDeclaredField("mShiftingMode");
                shiftingMode.Accessible = true;
                shiftingMode.SetBoolean(menuView, enableShiftMode);
                shiftingMode.Accessible = false;
                shiftingMode.Dispose();

                for (int i = 0; i < menuView.ChildCount; i++)
                {
                    var item = menuView.GetChildAt(i) as BottomNavigationItemView;
                    if (item == null)
                    {
                        continue;
                    }

                    item.SetShiftingMode(enableItemShiftMode);
                    // This re-applies each item's current checked state after its mode changes.
                    item.SetChecked(item.ItemData.IsChecked);
                }

                menuView.UpdateMenuView();

            }
            catch (Exception)
            {
            }
        }
    }
}
