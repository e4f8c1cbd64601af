/*
 * Holds one milestone record, linked to a baby by BabyProfileId, with an optional photo kept as
 * bytes plus a type and a path. The three display flags raise PropertyChanged through SetField and
 * are left out of JSON, so they exist only on screen while the stored fields serialize as usual.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    /// <summary>
    /// A milestone of a baby, with an optional photo. The list page toggles WidthGrid,
    /// OpacityFrame and CheckmarkImageSource while it is shown, so those notify.
    /// </summary>
    public class Milestone : TableData, INotifyPropertyChanged
    {
        private bool widthGrid;
        private bool opacityFrame;
        private bool checkmarkImageSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        /// <summary>
        /// Both the type object and its Id are stored, and nothing here keeps them in step when one
        /// changes.
        /// </summary>
        public MilestonesTitleType MilestoneTitleType { get; set; }

        public string MilestoneTitleTypeId { get; set; }

        public string Description { get; set; }

        public DateTime Date { get; set; }

        public string BabyProfileId { get; set; }

        public byte[] ImageStream { get; set; }

        public string ImageType { get; set; }

        public string ImagePath { get; set; }

        [JsonIgnore]
        public bool WidthGrid
        {
            get { return widthGrid; }
            set { SetField(ref widthGrid, value); }
        }

        [JsonIgnore]
        public bool OpacityFrame
        {
            get { return opacityFrame; }
            set { SetField(ref opacityFrame, value); }
        }

        [JsonIgnore]
        public bool CheckmarkImageSource
        {
            get { return checkmarkImageSource; }
            set { SetField(ref checkmarkImageSource, value); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property, so WidthGrid's setter raises the event
        /// for "WidthGrid"; setting the value it already has returns early and raises nothing.
        /// </summary>
        private void SetField(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            // With no handler attached, the null-conditional call skips raising.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
