/*
 * Actions a view model can ask of its view: set the background and title, dismiss (successful by
 * default), end editing with an optional completion callback, keep the screen on and scroll. It
 * also checks permissions synchronously or requests them asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace SelmeTia.ViewModels.Interfaces
{

    public interface IViewDelegate
    {
        void UpdateBackground(string resource);
        string ScreenTitle { get; set; }

        void Dismiss(bool successFull = true);

        void EndEditing(Action completion = null);

        void KeepScreenOn(bool enabled);

        PermissionStatus HasPermission(PermissionType permissionType);

        Task<PermissionStatus> RequestPermission(PermissionType permissionType);

        void ScrollTo(ScrollDirection direction);
    }
}
