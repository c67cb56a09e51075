using System;

namespace BRADEVAN
{
    /// <summary>Storable form of a Printer: enum and signed values as the bytes of the Printers columns.</summary>
    [Serializable]
    public class DBReadyPrinter
    {
        public string MacAddr { get; set; }
        public byte PaperType { get; set; }
        public byte HorizontalAlign { get; set; }
        public byte VerticalAlign { get; set; }
        public byte Darkness { get; set; }
        public byte Speed { get; set; }

        public DBReadyPrinter(Printer printer)
        {
            MacAddr = printer.MacAddr;
            PaperType = (byte)printer.PaperType;
            HorizontalAlign = printer.HorizontalAlign;
            // Two's complement byte, read back with TTDatabase.ConvertTo2Complement.
            VerticalAlign = unchecked((byte)printer.VerticalAlign);
            Darkness = printer.Darkness;
            Speed = printer.Speed;
        }

        public DBReadyPrinter()
        {
        }
    }
}
