/*
 * Draws an image file into the effect buffer and moves it with the shared rectangle-movement
 * calculation, optionally stretched to the buffer size; the file can be a still, an animated image
 * or a numbered sequence of files. Settings round-trip through Parms2String and String2Parms as a
 * separator-joined list in a fixed order, ResetParms supplies the defaults, and ImportParms maps
 * an external key/value set onto the same settings. Render keeps the loaded Image, the Bitmap made
 * from its current frame, frame timing and movement offsets in fields between calls. It reloads
 * only when the chosen file changes, a sequence is in use, or nothing is loaded yet.
 * ResetState(true) clears the offsets and the remembered file name so the next Render reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ZenriVel.PixelEditor.Effects
{
    sealed class EffectPicture : JalneVia
    {
        public String e_Picture_File { get; set; }
        public bool e_Scale_Image { get; set; }
        public RectangleMovement e_Movement { get; set; }

        IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        /// <summary>
        /// Runs from -50 to 50 with no end labels; the sampled value is handed to CalcRectMovement
        /// on each frame.
        /// </summary>
        IntRange m_Position_Offset = new IntRange(-50, 50, "", "");
        public IntRange e_Position_Offset { get { return m_Position_Offset; } }

        IntRange m_PeekABoo_Hold_Time = new IntRange(0, 100, "Short", "Long");
        public IntRange e_PeekABoo_Hold_Time { get { return m_PeekABoo_Hold_Time; } }

        IntRange m_Wiggle = new IntRange(0, 100, "None", "Large");
        public IntRange e_Wiggle { get { return m_Wiggle; } }

        public override string Parms2String()
        {
            // The file name is escaped so a separator character inside a path cannot split it on
            // reading; the field order here is the index order String2Parms reads back, so both
            // lists must change together.
            return Uri.EscapeDataString(e_Picture_File) + parmsep +
                   e_Scale_Image + parmsep +
                   e_Movement + parmsep +
                   e_Position_Offset.ToString() + parmsep +
                   e_PeekABoo_Hold_Time.ToString() + parmsep +
                   e_Wiggle.ToString() + parmsep +
                   e_Speed.ToString();
        }

        public override void String2Parms(String parmString)
        {
            // Resetting first means a shorter string, such as one with fewer fields, leaves the
            // missing trailing settings at their defaults.
            ResetParms();
            String[] parms = parmString.Split(EffectBaseClass.parmsepch);
            if (parms.Length > 0)
            {
                e_Picture_File = Uri.UnescapeDataString(parms[0]);
            }
            if (parms.Length > 1)
            {
                e_Scale_Image = Convert.ToBoolean(parms[1]);
            }
            if (parms.Length > 2)
            {
                RectangleMovement efdir;
                // If the text names no RectangleMovement member, TryParse sets efdir to the enum's
                // default value and that value is stored.
                Enum.TryParse<RectangleMovement>(parms[2], out efdir);
                e_Movement = efdir;
            }
            if (parms.Length > 3)
            {
                e_Position_Offset.FromString(parms[3]);
            }
            if (parms.Length > 4)
            {
                e_PeekABoo_Hold_Time.FromString(parms[4]);
            }
            if (parms.Length > 5)
            {
                e_Wiggle.FromString(parms[5]);
            }
            if (parms.Length > 6)
            {
                e_Speed.FromString(parms[6]);
            }
        }
        public override void ImportParms(String programNameVersion, Dictionary<String, String> dicParms)
        {
            // Only the ImportXlights3 case does anything; any other name leaves every setting
            // untouched, and keys absent from dicParms keep their current values because nothing
            // is reset here.
            switch (programNameVersion)
            {
                case ImportXlights3:
                    string str;
                    if (dicParms.TryGetValue("TEXTCTRL_Pictures_Filename", out str))
                    {
                        e_Picture_File = str;
                    }
                    if (dicParms.TryGetValue("SLIDER_Speed", out str))
                    {
                        // The imported slider is scaled by 5/2 in integer arithmetic, e.g. 10
                        // becomes 25 and 7 becomes 17.
                        e_Speed.SetLockedValue(Convert.ToInt32(str) * 5 / 2);
                    }
                    // Scaling is switched off before the direction switch so that only the
                    // "scaled" choice turns it back on.
                    e_Scale_Image = false;
                    switch( dicParms["CHOICE_Pictures_Direction"] )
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
                        case "peekaboo":
                            e_Movement = RectangleMovement.peekaboo_bottom;
                            break;
                        case "peekaboo 90":
                            e_Movement = RectangleMovement.peekaboo_left;
                            break;
                        case "peekaboo 180":
                            e_Movement = RectangleMovement.peekaboo_top;
                            break;
                        case "peekaboo 270":
                            e_Movement = RectangleMovement.peekaboo_right;
                            break;
                        // This choice has no movement of its own; it becomes no movement plus a
                        // wiggle of 10.
                        case "flag wave":
                            e_Movement = RectangleMovement.none;
                            e_Wiggle.SetLockedValue( 10 );
                            break;
                        case "scaled":
                            e_Movement = RectangleMovement.none;
                            e_Scale_Image = true;
                            break;
                        // Any direction text not listed above falls back to no movement.
                        default:
                            e_Movement = RectangleMovement.none;
                            break;
                    }
                    break;
            }
        }

        public override void ResetParms()
        {
            // An empty file name makes Render return with a cleared buffer.
            e_Picture_File = String.Empty;
            e_Scale_Image = true;
            e_Movement = RectangleMovement.none;
            e_Position_Offset.SetLockedValue(0);
            e_PeekABoo_Hold_Time.SetLockedValue(10);
            e_Wiggle.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
        }
        public override void ResetState(bool newEffect)
        {
            // Only a new effect forgets its offsets and last file; clearing LastFileName makes the
            // next Render treat the file as changed, reload it and restart any sequence numbering.
            if (newEffect)
            {
                xOffset = 0;
                yOffset = 0;
                LastFileName = String.Empty;
            }
        }

        /// <summary>
        /// Holds e_Picture_File as it was at the last load, not the sequence file actually opened;
        /// Render compares against it to tell when a different file was chosen.
        /// </summary>
        string LastFileName = String.Empty;
        /// <summary>
        /// bitmap is the frame actually drawn and is rebuilt from image whenever the frame or the
        /// scale setting changes; both objects are disposed before replacement and again in
        /// Dispose.
        /// </summary>
        Bitmap bitmap = null;
        Image image = null;
        bool LastScaleImage;

        /// <summary>
        /// FrameDelay has one entry per frame, in Render calls; FrameTicks counts Render calls
        /// since the current frame was made.
        /// </summary>
        int FrameCount = 1;
        List<int> FrameDelay = new List<int>();
        int CurrentFrame;
        int FrameTicks;

        /// <summary>
        /// Stays -1 until a sequence starts, then holds the number of the file loaded last.
        /// </summary>
        int FileSequenceNum = -1;
        bool IsFileSequence = false;

        /// <summary>
        /// Movement offsets kept between frames and passed to CalcRectMovement by reference, so
        /// whatever it stores in them carries to the next call.
        /// </summary>
        double xOffset;
        double yOffset;

        public override int MaxColorsUsed { get { return 0; } }
        public override void Render()
        {
            // Cleared first so an empty name, a missing file or a caught exception all leave a
            // blank frame.
            buffer.Clear();
            if (e_Picture_File.Length == 0)
            {
                return;
            }
            if (!File.Exists(e_Picture_File))
            {
                return;
            }
            // Any exception while loading, converting or positioning the image is caught and
            // ignored, so that frame stays as cleared above.
            try
            {
                // A file sequence reloads on every Render, because each call steps to the next
                // numbered file.
                if ((e_Picture_File != LastFileName) || IsFileSequence || (image == null))
                {
                    String fileName = e_Picture_File;
                    // dotPos > 0 needs some name before the extension; a path with no dot skips
                    // sequence handling and loads e_Picture_File as it is.
                    int dotPos = e_Picture_File.LastIndexOf(".");
                    if (dotPos > 0)
                    {
                        String ext = e_Picture_File.Substring(dotPos);
                        String basefileName = e_Picture_File.Substring(0,dotPos);
                        // Example: for snow-1.png the first call opens snow-1.png and the next
                        // snow-2.png; the final character of the base name is replaced by the
                        // number, so snow-10.png follows snow-9.png.
                        if (basefileName.EndsWith("-1"))
                        {
                            IsFileSequence = true;
                            FileSequenceNum = ((e_Picture_File != LastFileName) ? 1 : FileSequenceNum + 1);
                            fileName = basefileName.Substring(0, basefileName.Length - 1) + FileSequenceNum + ext;
                            // When the next numbered file does not exist, the sequence wraps back
                            // to the chosen file and restarts the count.
                            if (!File.Exists(fileName))
                            {
                                fileName = e_Picture_File;
                                FileSequenceNum = 1;
                            }
                        }
                        else if (basefileName.EndsWith("0000"))
                        {
                            // Example: for clip0000.bmp the calls open clip0000.bmp, then
                            // clip0001.bmp and so on, with the four zeros replaced by the number
                            // padded to four digits.
                            IsFileSequence = true;
                            FileSequenceNum = ((e_Picture_File != LastFileName) ? 0 : FileSequenceNum + 1);
                            fileName = basefileName.Substring(0, basefileName.Length - 4) + FileSequenceNum.ToString("0000") + ext;
                            if (!File.Exists(fileName))
                            {
                                fileName = e_Picture_File;
                                FileSequenceNum = 0;
                            }

                        }
                    }
                    // The previous image and bitmap are released before loading, so the old
                    // objects are not kept alive alongside the new ones.
                    if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                    image = Image.FromFile(fileName);
                    // The chosen name is stored rather than fileName, so stepping through a
                    // sequence does not look like a new selection.
                    LastFileName = e_Picture_File;

                    // Frames are counted along the image's first frame dimension; a still image
                    // gives one frame.
                    FrameDimension frame = new FrameDimension(image.FrameDimensionsList[0]);
                    FrameCount = image.GetFrameCount(frame);
                    FrameDelay.Clear();
                    if (FrameCount > 1)
                    {
                        // For animated images the property's value is read as consecutive 4-byte
                        // integers, one per frame, each divided by 5 in integer arithmetic to give
                        // the Render calls that frame is held, e.g. 10 becomes 2 and 4 becomes 0.
                        PropertyItem item = image.GetPropertyItem(0x5100);
                        for (int i = 0; i < FrameCount; i++)
                        {
                            FrameDelay.Add(BitConverter.ToInt32(item.Value, i * 4) / 5);
                        }
                    }
                    else
                    {
                        // A single frame gets a zero delay so FrameDelay[CurrentFrame] is always a
                        // valid index.
                        FrameDelay.Add(0);
                    }

                    // Timing restarts at frame 0; bitmap was disposed above, so the block below
                    // rebuilds it on this same call.
                    FrameTicks = 0;
                    CurrentFrame = 0;

                }
                // A new bitmap is made when the scale setting flips, when an animated frame has
                // been held for its delay, or when none exists; a one-frame image is otherwise
                // reused unchanged.
                if (e_Scale_Image != LastScaleImage ||
                    ((FrameCount > 1) && ( FrameTicks >= FrameDelay[CurrentFrame])) ||
                    (bitmap == null))
                {
                    int nextFrame;
                    if (FrameCount > 1)
                    {
                        // Frames advance one at a time and wrap to 0 after the last.
                        nextFrame = CurrentFrame + 1;
                        if (nextFrame >= FrameCount)
                        {
                            nextFrame = 0;
                        }
                        image.SelectActiveFrame(FrameDimension.Time, nextFrame);
                        CurrentFrame = nextFrame;
                        FrameTicks = 0;
                    }
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                    // Scaling stretches the frame to exactly the buffer's width and height;
                    // otherwise the bitmap keeps the image's own pixel size and can be larger or
                    // smaller than the buffer.
                    if (e_Scale_Image)
                    {
                        bitmap = new Bitmap(image, buffer.width, buffer.height);
                    }
                    else
                    {
                        bitmap = new Bitmap(image);
                    }
                    LastScaleImage = e_Scale_Image;
                }
                // Counted on every Render, so a frame with delay 2 is shown on two calls and
                // replaced on the third.
                FrameTicks++;
                int speed = e_Speed.GetValue(buffer.TimeRatio);
                int position_offset = e_Position_Offset.GetValue(buffer.TimeRatio);
                int wiggle = e_Wiggle.GetValue(buffer.TimeRatio);
                int PeekABoo_Hold_Time = e_PeekABoo_Hold_Time.GetValue(buffer.TimeRatio);
                // Each setting is sampled at the buffer's TimeRatio, and the returned point is the
                // offset used to copy the bitmap into the buffer.
                Point pos = CalcRectMovement(bitmap.Size, e_Movement, speed, position_offset, wiggle, PeekABoo_Hold_Time, ref xOffset, ref yOffset);
                buffer.LoadBitmapOffset(bitmap,pos.X,pos.Y);

            }
            catch (Exception)
            {
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The bitmap and image are released only on an explicit dispose; base.Dispose runs in
            // both cases.
            if (disposing)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
