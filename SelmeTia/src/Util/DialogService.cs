/*
 * Shows a DialogModel or a plain message with an optional OK callback, and a progress dialog whose
 * dismissal callers can await.
 */
using System;
using System.Threading.Tasks;
using SelmeTia;
using SelmeTia.State.App;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Util
{
    public interface IDialogHandler
    {
        void ShowDialog(DialogModel dialog);
        void ShowDialog(string message, Action okAction = null);
        void ShowProgressDialog(string message);
        Task DismissProgressDialog();
    }
}
