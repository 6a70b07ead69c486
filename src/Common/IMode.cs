/*
 * Contract returning a frontend DLL name and an integer Hyper-V check result.
 */
namespace BrilaLix.hyperDroid.Common
{
    public interface IMode
    {
        string FrontendDllName();
        int CheckHyperV();
    }
}
