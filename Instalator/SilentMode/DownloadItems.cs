/*
 * Download step of the silent-mode chain. ProcessRequest hands the component list to a
 * ProductDownloadModel and starts it, and the result event either passes the same list to the
 * successor or ends the process. A path error, a timeout or a false result exits with
 * ExitCode.DownloadFailed, and success without a successor exits with ExitCode.Success.
 */
using Instalator.Commons;
using Instalator.Model;
using InstalatorCore.Download;
using System;
using System.Collections.Generic;

namespace Instalator.SilentMode
{
    /// <summary>
    /// Pobieranie komponentów
    /// </summary>
    class DownloadItems : ResponsiblityApprover
    {
        private ProductDownloadModel _productDownloadModel;

        public DownloadItems()
        {
            _productDownloadModel = new ProductDownloadModel();
            _productDownloadModel.AllItemsDownloaded += ProductDownloadModel_AllItemsDownloaded;
            _productDownloadModel.DownloadPathError += (s, e) => Environment.Exit((int)ExitCode.DownloadFailed);
            _productDownloadModel.DownloadTimeout += (s, e) => Environment.Exit((int)ExitCode.DownloadFailed);
        }

        private void ProductDownloadModel_AllItemsDownloaded(object sender, ProductDownloadedEventArgs e)
        {
            // Unsubscribed first, so only the first result from this model is acted on.
            _productDownloadModel.AllItemsDownloaded -= ProductDownloadModel_AllItemsDownloaded;

            if (e.Success)
            {
                if (successor != null)
                {
                    successor.ProcessRequest(_productDownloadModel.ItemsToDownload);
                }
                else
                {
                    Environment.Exit((int)ExitCode.Success);
                }
            }
            else
            {
                Environment.Exit((int)ExitCode.DownloadFailed);
            }
        }

        public override void ProcessRequest(List<ComponentVersionExtended> components)
        {
            _productDownloadModel.ItemsToDownload = components;
            _productDownloadModel.Download();
        }
    }
}
