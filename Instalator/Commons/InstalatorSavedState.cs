/*
 * Saves a ProductInstallationModel to a fixed file in the user's temp folder through StateManager.
 * It can be read back later and deleted once no longer needed. Every instance uses the same path,
 * so all instances read and overwrite one file.
 */
using Instalator.Model;
using InstalatorCore.Configuration;
using NLog;
using System;
using System.IO;

namespace Instalator.Commons
{
    internal sealed class InstalatorSavedState
    {
        private static InstalatorSavedState instance = null;
        private static object padlock = new object();
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private StateManager _stateManager;
        private string _path;

        /// <summary>
        /// The first read creates the shared object under the lock; later reads return that same
        /// object, so concurrent first reads cannot create two.
        /// </summary>
        public InstalatorSavedState Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new InstalatorSavedState();
                    }
                    return instance;
                }
            }
        }

        public InstalatorSavedState()
        {
            var rootPath = Path.GetTempPath();
            var fileName = "InstalatorSavedState.tmp";
            // The fixed file name means each saved state replaces the previous one.
            _path = Path.Combine(rootPath, fileName);
            _stateManager = new StateManager(_path);
        }

        public ProductInstallationModel ReadConfiguration()
        {
            return _stateManager.Load<ProductInstallationModel>();
        }

        public bool SaveConfiguration(ProductInstallationModel productInstallationModel)
        {
            return _stateManager.Save(productInstallationModel);
        }

        public void Remove()
        {
            try
            {
                // File.Delete does not throw for a missing file; other errors, such as a locked
                // file or denied access, are logged and swallowed, so Remove never throws.
                File.Delete(_path);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się usunąć pliku z zapisanym stanem do autostartu");
            }
        }
    }
}
