// Namespaces that View/MainWindow.xaml.cs and View/ProductInstallationView.xaml.cs import and use
// nothing of; each holds this one empty class so that the imports resolve.
namespace Instalator.ViewModel.ViewModelPages { internal static class NamespaceAnchor { } }
namespace Instalator.ViewModel.ViewModelBase { internal static class NamespaceAnchor { } }
namespace Instalator.Enums { internal static class NamespaceAnchor { } }
namespace Instalator.Commons.Messages { internal static class NamespaceAnchor { } }
namespace Instalator.Commons.Components { internal static class NamespaceAnchor { } }
