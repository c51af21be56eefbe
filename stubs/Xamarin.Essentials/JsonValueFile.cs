// Stand-in support for Xamarin.Essentials' Preferences and SecureStorage: a key/value JSON file in the data folder.
using System.IO;
using MiriRo.Stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    internal class JsonValueFile
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public JsonValueFile(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath => Path.Combine(DataFolder.Path, _fileName);

        public T Get<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                var token = Read()[key];
                return token is null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Read();
                // A null value is kept as JSON null, so SecureStorage.SetAsync accepts null here,
                // while Xamarin.Essentials rejects it with ArgumentNullException.
                values[key] = value is null ? JValue.CreateNull() : JToken.FromObject(value);
                Write(values);
            }
        }

        public bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                var removed = values.Remove(key);
                if (removed)
                    Write(values);
                return removed;
            }
        }

        private JObject Read()
            => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        private void Write(JObject values)
            => File.WriteAllText(FilePath, values.ToString(Formatting.Indented));
    }
}
