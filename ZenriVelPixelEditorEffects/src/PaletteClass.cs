namespace ZenriVel.PixelEditor.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Xml;

    using ZenriVel.DotNetShared;

    /// <summary>
    /// Class Palette.
    /// </summary>
    /// <seealso cref="ZenriVel.DotNetShared.SharedObjectBase" />
    public class PaletteClass : SharedObjectBase
    {
        #region fields
        /// <summary>
        /// The indices of the active colors
        /// </summary>
        private List<int> listActiveColors = new List<int>();

        /// <summary>
        /// The list color/endcolor
        /// </summary>
        private List<ColorPair > listColors = new List<ColorPair >();
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteClass" /> class.
        /// </summary>
        public PaletteClass()
            : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteClass" /> class.
        /// </summary>
        /// <param name="newid">The newid.</param>
        public PaletteClass(string newid)
            : base(newid)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether [start end colors].
        /// </summary>
        /// <value><c>true</c> if [start end colors]; otherwise, <c>false</c>.</value>
        public bool StartEndColors { get; set; }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            listActiveColors.Clear();
            listColors.Clear();
        }

        /// <summary>
        /// Adds an entry to the end of the list.
        /// </summary>
        /// <param name="newStartColor">Color of the new start.</param>
        /// <param name="newEndColor">Color of the new end.</param>
        /// <param name="active">if set to <c>true</c> [active].</param>
        public void AddEntry(Color newStartColor, Color newEndColor, bool active)
        {
            if (active)
            {
                // The stored value is the index the new pair will get, since listColors.Count is
                // read before the Add.
                listActiveColors.Add(listColors.Count);
            }

            listColors.Add(new ColorPair(newStartColor, newEndColor));
        }

        /// <summary>
        /// Gets the color count.
        /// </summary>
        /// <value>The color count.</value>
        public int ActiveColorCount
        {
            get
            {
                // The count never reports below 1, so divisions by colour count stay defined;
                // GetColor still returns White when no colour is active.
                return Math.Max(listActiveColors.Count, 1);
            }
        }

        public int TotalColorCount
        {
            get
            {
                return listColors.Count;
            }
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="activeColorIndex">The index among the active colors.</param>
        /// <param name="timeRatio">The time ratio.</param>
        /// <returns>Color.</returns>
        public Color GetColor(int activeColorIndex, double timeRatio)
        {
            // An out-of-range index falls back to White instead of throwing, so the modulo below
            // never changes a valid index.
            if (activeColorIndex < 0 || activeColorIndex >= listActiveColors.Count)
            {
                return Color.White;
            }

            int trueColorIndex = listActiveColors[activeColorIndex % listActiveColors.Count];
            if (StartEndColors)
            {
                return ColorUtils.Get2ColorBlend(listColors[trueColorIndex], timeRatio);
            }
            else
            {
                return listColors[trueColorIndex].startColor;
            }
        }

        /// <summary>
        /// GetEntry gets values for a entry. returns true if the entry is found, and false if it does not exist.
        /// </summary>
        /// <param name="allColorIndex">Index of the color within all colors (not just active). This is less than TotalColorCount</param>
        /// <param name="startColor">Color of the start.</param>
        /// <param name="endColor">Color of the end.</param>
        /// <param name="active">if set to <c>true</c> [active].</param>
        /// <returns><c>true</c> if the entry exists, <c>false</c> otherwise.</returns>
        public bool GetEntry(int allColorIndex, out Color startColor, out Color endColor, out bool active)
        {
            if (0 <= allColorIndex && allColorIndex < listColors.Count)
            {
                startColor = listColors[allColorIndex].startColor;
                endColor = listColors[allColorIndex].endColor;
                active = listActiveColors.Contains(allColorIndex);
                return true;
            }

            startColor = Color.Black;
            endColor = Color.Black;
            active = false;
            return false;
        }

        /// <summary>
        /// Colorses to string.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <remarks>
        /// break every private field into a string.
        ///  each color will be broken into a comma delimited set of
        ///
        ///      <Start Color (8 HEX)>,
        ///      <end color (8 HEX)>,
        ///      <active (1 or 0)>
        ///
        ///  items will be seperated by a ;
        /// </remarks>
        private string Colors2String()
        {
            StringBuilder strPalette = new StringBuilder();

            for (int i = 0; i < listColors.Count; i++)
            {
                if (strPalette.Length > 0)
                {
                    strPalette.Append(";");
                }
                string strActive = listActiveColors.Contains(i) ? "1" : "0";
                // ARGB is written as unpadded hex, so alpha 0 colours produce fewer than 8 digits;
                // parsing with base 16 still reads them.
                strPalette.Append(listColors[i].startColor.ToArgb().ToString("X") + "," + listColors[i].endColor.ToArgb().ToString("X") + "," + strActive);
            }

            return strPalette.ToString();
        }

        /// <summary>
        /// Paletteses to string.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <remarks>
        /// /// break every private field into a string.
        ///  each color will be broken into a comma delimited set of
        ///
        ///      <Start Color (8 HEX)>,
        ///      <end color (8 HEX)>,
        ///      <active (1 or 0)>
        ///
        ///  items will be seperated by a ;
        /// </remarks>
        public string Palette2String()
        {
            // The trailing ";1" or ";0" is a one-field item that String2Palette reads as the
            // StartEndColors flag.
            return Colors2String() + ((StartEndColors) ? ";1" : ";0");
        }

        /// <summary>
        /// Strings to palette.
        /// </summary>
        /// <param name="paletteString">The palette string.</param>
        /// <remarks>
        /// convert a String Into all of the parms.
        ///  each color will be broken into a comma delimited set of
        ///
        ///      <Start Color (8 HEX)>,
        ///      <end color (8 HEX)>,
        ///      <active (1 or 0)>
        ///
        ///  items will be seperated by a ; such that there could be many colors
        /// </remarks>
        public void String2Palette(string paletteString)
        {
            this.Clear();

            //Breaking it out into serperate pieces
            string[] arColors = paletteString.Split(';');

            //For each of the serpeate pieces, break it out in its compenent parts, delimited by a `,`
            foreach (string color in arColors)
            {
                string[] fields = color.Split(',');
                // Items with three fields are colours and one-field items are the flag; other
                // counts are skipped silently.
                if (fields.Length == 3)
                {
                    this.AddEntry(Color.FromArgb(Convert.ToInt32(fields[0], 16)), Color.FromArgb(Convert.ToInt32(fields[1], 16)), fields[2].Equals("1"));
                }
                else if (fields.Length == 1)
                {
                    // An empty input splits into one empty item, which sets StartEndColors to
                    // false.
                    StartEndColors = fields[0].Equals("1");
                }
            }
        }

        /// <summary>
        /// Writes the XML collections.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXmlCollections(XmlWriter writer)
        {
            // The XML form omits the StartEndColors flag, so reading it back sets that flag to
            // false.
            writer.WriteAttributeString("colors", this.Colors2String());
        }

        /// <summary>
        /// Reads the XML collections.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadXmlCollections(XmlReader reader)
        {
            // A missing or empty attribute keeps the current palette rather than clearing it.
            string colors = reader.GetAttribute("colors");
            if (!String.IsNullOrEmpty(colors))
            {
                //clear anything existing and reload from scratch
                String2Palette(colors);
            }
        }
    }
}
