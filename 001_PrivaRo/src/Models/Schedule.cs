/*
 * TableData row tying an OriginDate to an EventType and a Frequency, each held as an id and a
 * nested object, plus user and baby profile links.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;
using System;

namespace PrivaRo.Models
{
    public class Schedule : TableData
    {
        [JsonProperty(PropertyName = "OriginDate")]
        public DateTime OriginDate { get; set; }

        [JsonProperty(PropertyName = "EventTypeId")]
        public string EventTypeId { get; set; }

        /// <summary>
        /// Nested objects are serialized in full next to their ids, and nothing here checks that an
        /// id matches its object.
        /// </summary>
        [JsonProperty(PropertyName = "EventType")]
        public EventType EventType { get; set; }
        [JsonProperty(PropertyName = "FrequencyId")]
        public string FrequencyId { get; set; }

        [JsonProperty(PropertyName = "Frequency")]
        public Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "User")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "BabyProfileId")]
        public string BabyProfileId { get; set; }

        [JsonProperty(PropertyName = "BabyProfile")]
        public BabyProfile BabyProfile { get; set; }

        /// <summary>
        /// JsonIgnore leaves FrequencyTime out of serialized output and skips it on input, so it
        /// holds only values set locally.
        /// </summary>
        [JsonIgnore()]
        public string FrequencyTime { get; set; }
    }
}
