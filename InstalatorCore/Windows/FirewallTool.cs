/*
 * Looks up and adds inbound allow rules by name through netsh, where a rule counts as present when
 * the show command exits with 0.
 */
namespace InstalatorCore.Windows
{
    /// <summary>
    /// Inbound rules of Windows Firewall, through netsh.
    /// </summary>
    public class FirewallTool
    {
        internal bool RuleExists(string name)
        {
            return OSHelper.RunTool("netsh", $"advfirewall firewall show rule name=\"{name}\"") == 0;
        }

        /// <summary>
        /// A rule is added only when none of that name exists, so repeated calls add no duplicates.
        /// </summary>
        internal bool AllowProgram(string name, string program)
        {
            return RuleExists(name) || AddRule(name, $"program=\"{program}\"");
        }

        internal bool AllowPort(string name, string protocol, int port)
        {
            return RuleExists(name) || AddRule(name, $"protocol={protocol} localport={port}");
        }

        /// <summary>
        /// Also gives false when netsh cannot start, as RunTool then returns -1.
        /// </summary>
        private static bool AddRule(string name, string match)
        {
            return OSHelper.RunTool("netsh", $"advfirewall firewall add rule name=\"{name}\" dir=in action=allow enable=yes profile=any {match}") == 0;
        }
    }
}
