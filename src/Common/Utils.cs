using Microsoft.Win32;

namespace BrilaLix.hyperDroid.Common
{
    public static class Utils
    {
        /// <summary>
        /// The agent's HTTP port, the DWORD AgentServerPort beside InstallDir and DataDir.
        /// </summary>
        public static int GetAgentServerPort()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Strings.RegBasePath);
            return (int)key.GetValue("AgentServerPort");
        }
    }
}
