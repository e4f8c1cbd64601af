// Stand-in for the platform's Application.Properties store (Xamarin.Forms.Internals.IDeserializer):
// a DataContractSerializer file in the data folder, as the Android platform kept it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Phone
{
    internal sealed class PropertiesStore : IDeserializer
    {
        private const string FileName = "PropertyStore.forms";

        /// <summary>
        /// Reads the file on the calling thread and returns an already completed task, unlike the
        /// Xamarin.Forms platform deserializer, which does its reading inside Task.Run.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var path = Path.Combine(PhonePlatform.DataFolder, FileName);
            if (!File.Exists(path))
                return Task.FromResult<IDictionary<string, object>>(null);

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)serializer.ReadObject(stream));
                }
            }
            catch (Exception e) when (e is SerializationException || e is IOException)
            {
                PhonePlatform.Write($"[properties] could not read {path}: {e.Message}");
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var path = Path.Combine(PhonePlatform.DataFolder, FileName);
            var temporary = path + ".tmp";
            using (var stream = File.Create(temporary))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            File.Move(temporary, path, overwrite: true);
            return Task.CompletedTask;
        }
    }
}
