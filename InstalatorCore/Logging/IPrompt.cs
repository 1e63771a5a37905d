using System;

namespace InstalatorCore.Logging
{
    /// <summary>
    /// Asks the user whether the log may be sent; the answer goes to the callback.
    /// </summary>
    public interface IPrompt
    {
        void ShowPrompt(Action<bool> callback);
    }
}
