namespace ZenriVel.PixelEditor.Effects
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using ZenriVel.DotNetShared;

    using HtmlRenderer;

    #endregion

    /// <summary>
    /// Effect TEXT
    /// </summary>
    /// <remarks>X and Y are signed Values for the offset of the Text</remarks>
    internal sealed class EffectText : JalneVia
    {
        #region fields

        /// <summary>
        /// Stores the Text
        /// </summary>
        private string _Text = string.Empty;

        /// <summary>
        /// InitRange(0, 100, "Small", "Large")
        /// </summary>
        private IntRange m_Font_Size = new IntRange(0, 100, "Small", "Large");

        /// <summary>
        /// InitRange(0, speedMax, "Slow", "Fast")
        /// </summary>
        private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");

        /// <summary>
        /// InitRange(-50, 50, "", "")
        /// </summary>
        private IntRange m_Position_Offset = new IntRange(-50, 50, string.Empty, string.Empty);

        /// <summary>
        /// InitRange(0, 100, "Short", "Long")
        /// </summary>
        private IntRange m_PeekABoo_Hold_Time = new IntRange(0, 100, "Short", "Long");

        /// <summary>
        /// InitRange(0, 100, "None", "Large")
        /// </summary>
        private IntRange m_Bounce = new IntRange(0, 100, "None", "Large");

        /// <summary>
        /// The last text
        /// </summary>
        private string lastText = string.Empty;

        /// <summary>
        /// The last font size
        /// </summary>
        private int lastFontSize = -1;

        /// <summary>
        /// The x offset
        /// </summary>
        private double xOffset;

        /// <summary>
        /// The y offset
        /// </summary>
        private double yOffset;

        /// <summary>
        /// The bitmap
        /// </summary>
        private Bitmap bitmap;
        #endregion

        /// <summary>
        /// Gets or sets E_KNOB_Text.
        /// </summary>
        /// <value>The E_ KNO b_ text.</value>
        public string e_Text
        {
            get
            {
                return this._Text;
            }

            set
            {
                this._Text = value;
            }
        }

        /// <summary>
        /// Gets E_RANGE_FontSize.
        /// </summary>
        /// <value>The E_RANGE_ font size.</value>
        public IntRange e_Font_Size
        {
            get
            {
                return this.m_Font_Size;
            }
        }

        /// <summary>
        /// CHOICE_Text_Dir1
        /// </summary>
        /// <value>The e_movement.</value>
        public RectangleMovement e_Movement { get; set; }

        /// <summary>
        /// Gets E_RANGE_Speed.
        /// </summary>
        /// <value>The E_RANGE_ speed.</value>
        public IntRange e_Speed
        {
            get
            {
                return this.m_Speed;
            }
        }

        /// <summary>
        /// Gets E_RANGE_PositionOffset.
        /// </summary>
        /// <value>The E_RANGE_ position offset.</value>
        public IntRange e_Position_Offset
        {
            get
            {
                return this.m_Position_Offset;
            }
        }

        /// <summary>
        /// Gets E_RANGE_PeekABooHoldTime.
        /// </summary>
        /// <value>The E_RANGE_ pee k_ Boo_ hold_ Time.</value>
        public IntRange e_PeekABoo_Hold_Time
        {
            get
            {
                return this.m_PeekABoo_Hold_Time;
            }
        }

        /// <summary>
        /// Gets E_RANGE_Bounce.
        /// </summary>
        /// <value>The E_RANGE_ bounce.</value>
        public IntRange e_Bounce
        {
            get
            {
                return this.m_Bounce;
            }
        }

        #region "Abstract Methods"

        /// <summary>
        /// Parmses to string.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <remarks>break every private field into a string
        ///     KNOB Text1
        ///     SLIDER font size
        ///     CHOICE Movement1
        ///     SLIDER position offset1
        ///     SLIDER hold time
        ///     SLIDER bounce
        ///     SLIDER speed
        /// </remarks>
        public override string Parms2String()
        {
            // The text is percent-escaped so that separator characters inside it cannot split the
            // parameter string.
            return Uri.EscapeDataString(this.e_Text) + parmsep + this.e_Font_Size + parmsep + this.e_Movement + parmsep + this.e_Position_Offset + parmsep + this.e_PeekABoo_Hold_Time + parmsep + this.e_Bounce + parmsep + this.e_Speed;
        }

        /// <summary>
        /// Strings to parms.
        /// </summary>
        /// <param name="parmString">The parm string.</param>
        /// <remarks>
        ///  convert a String Into all of the parms
        ///     KNOB Text1 //no validation needed
        ///     SLIDER font size
        ///     CHOICE Movement
        ///     SLIDER position offset //SignedX
        ///     SLIDER hold time
        ///     SLIDER bounce
        ///     SLIDER speed
        /// </remarks>
        public override void String2Parms(string parmString)
        {
            // The reset also sets lastFontSize to -1, so the next Render rebuilds the bitmap.
            ResetParms();

            string[] arParms = parmString.Split(parmsepch);
            if (arParms.Length > 0)
            {
                // Any text that could not be escaped would be unescaped here and could break the
                // field positions, so it must be written with Parms2String.
                this.e_Text = Uri.UnescapeDataString(arParms[0]);
            }

            if (arParms.Length > 1)
            {
                this.e_Font_Size.FromString(arParms[1]);
            }

            if (arParms.Length > 2)
            {
                Enum.TryParse(arParms[2], out RectangleMovement newMovement);
                this.e_Movement = newMovement;
            }

            if (arParms.Length > 3)
            {
                this.e_Position_Offset.FromString(arParms[3]);
            }

            if (arParms.Length > 4)
            {
                this.e_PeekABoo_Hold_Time.FromString(arParms[4]);
            }

            if (arParms.Length > 5)
            {
                this.e_Bounce.FromString(arParms[5]);
            }

            if (arParms.Length > 6)
            {
                this.e_Speed.FromString(arParms[6]);
            }
        }

        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            string scratch;

            switch (programNameVersion)
            {
                case ImportXlights3:
                    if (dicParms.TryGetValue("TEXTCTRL_Text_Line1", out scratch))
                    {
                        this.e_Text = scratch;
                    }

                    if (dicParms.TryGetValue("SLIDER_Speed", out scratch))
                    {
                        // The 5/2 scaling with integer division matches the spiral import, so 20
                        // becomes 50.
                        this.e_Speed.SetLockedValue((Convert.ToInt32(scratch) * 5) / 2);
                    }

                    if (dicParms.TryGetValue("SLIDER_Text_Position1", out scratch))
                    {
                        // The imported position 0..100 is centred into -50..50.
                        this.e_Position_Offset.SetLockedValue(Convert.ToInt32(scratch) - 50);
                    }

                    // An absent direction leaves scratch null, which takes the default: no movement.
                    dicParms.TryGetValue("CHOICE_Text_Dir1", out scratch);
                    switch (scratch)
                    {
                        case "left":
                            e_Movement = RectangleMovement.left;
                            break;
                        case "right":
                            e_Movement = RectangleMovement.right;
                            break;
                        case "up":
                            e_Movement = RectangleMovement.up;
                            break;
                        case "down":
                            e_Movement = RectangleMovement.down;
                            break;
                        case "up-left":
                            e_Movement = RectangleMovement.up_left;
                            break;
                        case "down-left":
                            e_Movement = RectangleMovement.down_left;
                            break;
                        case "up-right":
                            e_Movement = RectangleMovement.up_right;
                            break;
                        case "down-right":
                            e_Movement = RectangleMovement.down_right;
                            break;
                        case "wavey L-R/up-down":
                            // The wavy mode becomes left movement plus a fixed bounce of 50.
                            e_Movement = RectangleMovement.left;
                            e_Bounce.SetLockedValue(50);
                            break;
                        default:
                            e_Movement = RectangleMovement.none;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Resets the parameters.
        /// </summary>
        public override void ResetParms()
        {
            this.e_Text = string.Empty;
            this.e_Font_Size.SetLockedValue(50);
            this.e_Movement = RectangleMovement.none;
            this.e_Position_Offset.SetLockedValue(0);
            this.e_PeekABoo_Hold_Time.SetLockedValue(10);
            this.e_Bounce.SetLockedValue(0);
            this.e_Speed.SetLockedValue(12);

            // -1 never equals a real font size (min 0), so the next render must rebuild the text
            // bitmap.
            this.lastFontSize = -1; // force new font
        }

        /// <summary>
        /// Resets the state.
        /// </summary>
        /// <param name="newEffect">if set to <c>true</c> [new effect].</param>
        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                this.xOffset = 0;
                this.yOffset = 0;
            }
        }

        /// <summary>
        /// Colours come from the HTML styling (white), not from the palette.
        /// </summary>
        public override int MaxColorsUsed => 0;

        /// <summary>
        /// Renders this instance.
        /// </summary>
        public override void Render()
        {
            buffer.Clear();

            if (string.IsNullOrEmpty(this.e_Text))
            {
                // Empty text leaves a cleared frame and skips the render; a previous bitmap is
                // kept, since lastText is not updated.
                return;
            }

            int fontSize = this.e_Font_Size.GetValue(buffer.TimeRatio);
            // Rebuilding the HTML image is costly, so it only happens when the text or the ramped
            // font size changes.
            if ((this.e_Text != this.lastText) || (fontSize != this.lastFontSize))
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }

                // The font size is a percentage of the buffer height with a 7px floor; for example
                // 50% of 32 rows gives 16px.
                int size = Math.Max(7, fontSize * this.buffer.height / 100);
                CssData styles = CssData.Parse($"div.PEMAIN,p {{ margin: 0; white-space: nowrap; font-size: {size}px; color:white; }}", true);
                // The text goes in unescaped, so any HTML markup in it is rendered as styling.
                string markup = "<div class='PEMAIN'>" + this.e_Text + "</div>";
                try
                {
                    using (Image image = HtmlRender.RenderToImageGdiPlus(markup, 0, 0, System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit, styles))
                    {
                        // The pixels are copied into a new Bitmap so they stay usable after the
                        // rendered image is disposed.
                        bitmap = new Bitmap(image);
                    }
                }
                catch (Exception)
                {
                    // A render failure shows the literal word "ERROR" in the same style, rather
                    // than leaving the bitmap null.
                    using (Image image = HtmlRender.RenderToImageGdiPlus("ERROR", 0, 0, System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit, styles))
                    {
                        bitmap = new Bitmap(image);
                    }
                }

                this.lastText = this.e_Text;
                this.lastFontSize = fontSize;
            }
            int speed = this.e_Speed.GetValue(buffer.TimeRatio);
            int positionOffset = this.e_Position_Offset.GetValue(buffer.TimeRatio);
            int bounce = this.e_Bounce.GetValue(buffer.TimeRatio);
            int holdTime = this.e_PeekABoo_Hold_Time.GetValue(buffer.TimeRatio);

            // xOffset and yOffset are passed by ref so that scroll progress carries over between
            // frames.
            System.Drawing.Point offset = CalcRectMovement(bitmap.Size, e_Movement, speed, positionOffset, bounce, holdTime, ref xOffset, ref yOffset);

            buffer.LoadBitmapOffset(this.bitmap, offset.X, offset.Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
