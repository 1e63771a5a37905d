using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.IO;

namespace InstalatorCore.Configuration
{
    /// <summary>
    /// Keeps a state object in a JSON file, e.g. an installation that goes on after a reboot.
    /// Objects without a parameterless constructor are rebuilt through their constructor's
    /// parameters, matched to the saved properties by name.
    /// </summary>
    public class StateManager
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { Converters = { new VersionConverter() } };
        private readonly string _filePath;

        public StateManager(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// The saved state, or the default when there is none or it cannot be read.
        /// </summary>
        public T Load<T>()
        {
            if (!File.Exists(_filePath))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(_filePath), _settings);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się odczytać zapisanego stanu " + _filePath);
                return default;
            }
        }

        public bool Save<T>(T state)
        {
            try
            {
                File.WriteAllText(_filePath, JsonConvert.SerializeObject(state, _settings));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się zapisać stanu " + _filePath);
                return false;
            }
        }
    }
}
