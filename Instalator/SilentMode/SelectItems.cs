/*
 * First step of the silent-mode chain. It loads the product configuration, picks one owned
 * component per requested name, adds the components those require, and forwards the combined list
 * to the successor. Work starts only when ProcessRequest receives null, as Silent passes. Loading
 * is asynchronous, so selection continues in the LoadComplete handler.
 */
using Instalator.Commons;
using Instalator.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Instalator.SilentMode
{
    /// <summary>
    /// Wybiera konfigurację komponentów
    /// </summary>
    class SelectItems : ResponsiblityApprover
    {
        private List<string> _productNames;
        private ProductSelectionModel _productSelectionModel;

        private List<ComponentVersionExtended> _selectedComponents;
        private List<ComponentVersionExtended> _requiredComponents;

        public SelectItems(List<string> productNames)
        {
            _selectedComponents = new List<ComponentVersionExtended>();
            _requiredComponents = new List<ComponentVersionExtended>();

            _productNames = productNames;
            _productSelectionModel = new ProductSelectionModel();
        }

        private void ProductSelectionModel_LoadComplete(object sender, EventArgs e)
        {
            _selectedComponents.Clear();

            // Each name takes the first owned component whose VersionName contains it, ignoring
            // case, so "pro" matches "Pro Suite". A name with no match adds null.
            _productNames.ForEach(name =>
            {
                _selectedComponents.Add(
                    _productSelectionModel.OwnComponents.FirstOrDefault(component => component.ComponentVersion.VersionName.IndexOf(name, StringComparison.OrdinalIgnoreCase) > -1));
            });

            var validList = _selectedComponents.Where(p => p != null).ToList();
            // Every name must have found a component, or the process exits with InvalidLicense;
            // two names may pick the same component.
            if (validList != null && validList.Count == _productNames.Count)
            {
                _selectedComponents.AddRange(_selectedComponents);
                _requiredComponents = _productSelectionModel.FindRequiredComponents(_selectedComponents);

                if (successor != null)
                {
                    // Distinct drops components that are both selected and required, and any
                    // repeats in the selection.
                    successor.ProcessRequest(
                        _selectedComponents
                        .Concat(_requiredComponents)
                        .Distinct()
                        .ToList());
                }
            }
            else
            {
                Environment.Exit((int)ExitCode.InvalidLicense);
            }
        }

        public override void ProcessRequest(List<ComponentVersionExtended> components)
        {
            if (components == null)
            {
                _productSelectionModel.LoadComplete += ProductSelectionModel_LoadComplete;
                _productSelectionModel.ConfigurationDownloadFailed += (s, e) => Environment.Exit((int)ExitCode.ConfigurationFailed);
                _productSelectionModel.GetConfiguration();
            }
        }
    }
}
