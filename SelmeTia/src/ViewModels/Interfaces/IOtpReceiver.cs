/*
 * Supplies a one-time password asynchronously; the task completes with it as a string.
 */
using System.Threading.Tasks;

namespace SelmeTia.ViewModels.Interfaces
{
    public interface IOtpReceiver
    {
        Task<string> ListenForOtp();
    }
}
