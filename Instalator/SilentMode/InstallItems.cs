/*
 * Install step of the silent-mode chain, and in every outcome shown here it ends the process with
 * an exit code. ProcessRequest first exits with RestartRequeried when a restart is already
 * pending, and with RunningProcesses when CheckProcessesRunning returns any process, and only then
 * starts Install. Failure and a restart demand exit with their own codes.
 */
using Instalator.Commons;
using Instalator.Model;
using InstalatorCore.Instal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Instalator.SilentMode
{
    /// <summary>
    /// Instalacja komponentów
    /// </summary>
    class InstallItems : ResponsiblityApprover
    {
        private ProductInstallationModel _productInstallationModel;

        public InstallItems()
        {
            _productInstallationModel = new ProductInstallationModel();
            _productInstallationModel.InstallationCompleted += _productInstallationModel_InstallationCompleted;
            _productInstallationModel.InstallationFailed += (s, e) => Environment.Exit((int)ExitCode.InstallationFailed);
            _productInstallationModel.RestartRequired += (s, e) => Environment.Exit((int)ExitCode.RestartRequeried);
        }

        private void _productInstallationModel_InstallationCompleted(object sender, InstallationCompletedEventArgs e)
        {
            // The status carried by the event becomes the process exit code as is.
            Environment.Exit(e.Status);
        }

        public override void ProcessRequest(List<ComponentVersionExtended> components)
        {
            if (_productInstallationModel.CheckRestartRequired())
            {
                Environment.Exit((int)ExitCode.RestartRequeried);
            }

            if (_productInstallationModel.CheckProcessesRunning().Any())
            {
                Environment.Exit((int)ExitCode.RunningProcesses);
            }

            _productInstallationModel.Install(components);
        }
    }
}
