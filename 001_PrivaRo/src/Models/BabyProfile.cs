using System;
using System.Collections.Generic;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    /// <summary>
    /// A baby whose day is tracked; each caregiver is linked to it by a relationship.
    /// </summary>
    public class BabyProfile : TableData
    {
        public string BabyName { get; set; }

        public DateTime DateOfBirth { get; set; }

        public Gender Gender { get; set; }

        public double Length { get; set; }

        public double Weight { get; set; }

        public string EthnicityId { get; set; }

        public string Zipcode { get; set; }

        public DateTime ReturnWorkDate { get; set; }

        /// <summary>
        /// Local file path or address of the photo.
        /// </summary>
        public string Picture { get; set; }

        /// <summary>
        /// File extension of the photo, e.g. ".jpg".
        /// </summary>
        public string ImageType { get; set; }

        public byte[] ImageStream { get; set; }

        public List<Relationship> Relationships { get; set; }
    }
}
