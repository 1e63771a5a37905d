/*
 * Empty start screen view model: it holds no state and its Init does nothing. Navigator uses its
 * shared instance as the first Previous screen.
 */
using Instalator.ViewModel.Helpers;

namespace Instalator.ViewModel
{
    internal class StartViewModel : BindableViewModel
    {
        public StartViewModel()
        {
            Navigator.Notify(this);
        }

        public StartViewModel(bool notify)
        {
            if (notify) Navigator.Notify(this);
        }

        public override void Init(object model)
        {
        }
    }
}
