/*
 * Keeps a printer's stored settings: address, paper type, alignment offsets, darkness and speed.
 * Only Name and the two alignments raise PropertyChanged; the other properties change without
 * notice.
 */
using System;
using System.ComponentModel;

namespace BRADEVAN
{
    /// <summary>
    /// A configured label printer (row of Printers). Name is the attached printer's id once it is
    /// found connected, and null otherwise.
    /// </summary>
    [Serializable]
    public class Printer : INotifyPropertyChanged
    {
        public Printer(string macAddr, byte paperType, byte horizontalAlign, sbyte verticalAlign, byte darkness, byte speed)
        {
            MacAddr = macAddr;
            // The paper type arrives as a byte and is cast to PaperType without a range check.
            PaperType = (PaperType)paperType;
            HorizontalAlign = horizontalAlign;
            VerticalAlign = verticalAlign;
            Darkness = darkness;
            Speed = speed;
        }

        public string MacAddr { get; set; }
        public PaperType PaperType { get; set; }
        public byte Darkness { get; set; }
        public byte Speed { get; set; }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        private byte horizontalAlign;
        public byte HorizontalAlign
        {
            get { return horizontalAlign; }
            set { horizontalAlign = value; OnPropertyChanged("HorizontalAlign"); }
        }

        private sbyte verticalAlign;
        /// <summary>
        /// VerticalAlign is signed, from -128 to 127, while HorizontalAlign is unsigned, from 0 to
        /// 255.
        /// </summary>
        public sbyte VerticalAlign
        {
            get { return verticalAlign; }
            set { verticalAlign = value; OnPropertyChanged("VerticalAlign"); }
        }

        /// <summary>
        /// [field: NonSerialized] keeps subscribers out of serialization, so a deserialized printer
        /// starts with no handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
