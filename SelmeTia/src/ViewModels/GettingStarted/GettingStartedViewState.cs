/*
 * Two states of the getting-started screen; the enum is internal to its assembly.
 */
namespace SelmeTia.ViewModels.GettingStarted
{
    enum GettingStartedViewState
    {
        AddMedicine,
        CreateAccount
    };
}
