/*
 * Carries the component version currently being processed to the handlers of an installation
 * event.
 */
using System;

namespace Instalator.Commons
{
    public class InstallationCurrentItemEventArgs : EventArgs
    {
        public ComponentVersionExtended ComponentVersion { get; set; }

        public InstallationCurrentItemEventArgs(ComponentVersionExtended componentVersion) => ComponentVersion = componentVersion;
    }
}
