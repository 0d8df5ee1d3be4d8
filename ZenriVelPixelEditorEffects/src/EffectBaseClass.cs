/*
 * Provides the effect framework of a pixel editor. Each effect is an abstract-base subclass that
 * renders into a shared buffer, stores its settings as a comma-separated string, and exposes
 * public "e_" properties that reflection turns into WinForms controls. EffectFactory creates
 * effects by short name, or builds parameter strings directly, and always calls ResetParms so
 * every setting has a value. The settings dialog binds in both directions: control events write
 * straight into the properties, and raising PropertiesUpdated copies property values back into the
 * controls, which happens when the dialog is shown. CalcRectMovement is a per-frame helper that
 * keeps its wobble phase and peekaboo state in the instance while the caller keeps the x/y
 * offsets. EffectMovie plays AVI frames into the buffer and keeps one reader open for the current
 * file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.IO;

using System.Xml.Serialization;

using RiffLib;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// Static helpers that hand out effects, or ready-made parameter strings, without the caller
    /// touching the effect classes.
    /// </summary>
    public static class EffectFactory
    {
        /// <summary>
        /// ResetParms first gives every field a default, then the three arguments overwrite them
        /// and Parms2String encodes the result. For example ("a,b.avi", true, false) gives
        /// "a%2Cb.avi,True,False"; the comma in the name is escaped so it does not split the
        /// fields.
        /// </summary>
        public static string MovieParms(string movieFile, bool scale, bool fullLength)
        {
            EffectMovie effect = new EffectMovie();
            effect.ResetParms();
            effect.e_Movie_File= movieFile;
            effect.e_Scale_Image = scale;
            effect.e_Full_Length = fullLength;
            return effect.Parms2String();
        }

         /// <summary>
         /// The empty string stands for an effect with no parameters.
         /// </summary>
         public static string NoneParms()
        {
             return string.Empty;
        }

        /// <summary>
        /// Creates the effect by the name its dialog shows, the class name less "Effect" (for
        /// example "Bars" for EffectBars), with its ResetParms defaults. Null when no effect has
        /// that name.
        /// </summary>
        public static EffectBaseClass CreateEffect(string effectName)
        {
            // The type is looked up only in this assembly and namespace, so "Movie" resolves to
            // ZenriVel.PixelEditor.Effects.EffectMovie. A name that matches no type gives null
            // here.
            Type type = typeof(EffectBaseClass).Assembly.GetType(typeof(EffectBaseClass).Namespace + ".Effect" + effectName);
            // The abstract check turns away intermediate bases such as JalneVia. The subclass
            // check turns away any unrelated type whose name happens to start with "Effect".
            if (type == null || type.IsAbstract || !type.IsSubclassOf(typeof(EffectBaseClass))) return null;
            // The true argument lets Activator use a non-public parameterless constructor as well
            // as a public one.
            EffectBaseClass effect = (EffectBaseClass)Activator.CreateInstance(type, true);
            effect.ResetParms();
            return effect;
        }
    }


    
    /// <summary>
    /// Root of every effect. Subclasses draw a frame in Render into buffer and round-trip their
    /// settings through Parms2String and String2Parms. They declare their settings as public "e_"
    /// properties, which AddEffectControls turns into editor controls.
    /// </summary>
    public abstract class EffectBaseClass : IDisposable
    {
        /// <summary>
        /// Render target. It must be assigned before Render or CalcRectMovement runs, since both
        /// read it, and Dispose sets it back to null.
        /// </summary>
        public EffectBufferClass buffer;
        /// <summary>
        /// Set by the first Dispose, so any later call returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Separator used when joining parameters. parmsepch is the same character in the form
        /// String.Split takes; the two must stay in step or saved strings would not read back.
        /// </summary>
        protected static string parmsep = ",";
        protected static char[] parmsepch = new char[] { ',' };
        /// <summary>
        /// One generator for all effects, created once when the class is first used.
        /// </summary>
        protected static Random random = new Random();

        public abstract void Render();
        public abstract string Parms2String();
        public abstract void String2Parms(string parmString);
        public abstract void ResetParms();
        public abstract void ResetState(bool newEffect);
        public abstract string Author();

         /// <summary>
         /// Standard dispose pattern: the virtual overload does the work, and SuppressFinalize
         /// tells the runtime not to finalize this object.
         /// </summary>
         public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

         /// <summary>
         /// Subclasses override this to release their own resources and then call the base. The
         /// base drops the buffer reference only when called from Dispose, and marks the object
         /// disposed in either case.
         /// </summary>
         protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                buffer = null;
            }
            disposed = true;
        }

         /// <summary>
         /// Frame a thumbnail should be taken from; zero unless a subclass overrides it.
         /// </summary>
         public virtual int RecommendedThumbnailFrame
         {
             get { return 0; }
         }

         /// <summary>
         /// Base default of six; EffectMovie overrides it with zero.
         /// </summary>
         public virtual int MaxColorsUsed
         {
             get { return 6; }
         }

         /// <summary>
         /// Frame interval shared by all effects: 50 ms, that is 20 frames a second.
         /// </summary>
         public static uint TimerMilliseconds
         {
             get { return 50; }
         }

         /// <summary>
         /// The same interval in hundredths of a second: 50 / 10 = 5.
         /// </summary>
         public static int TimerCSec
         {
             get { return (int)TimerMilliseconds / 10; }
         }

         /// <summary>
         /// Top of the speed scale. CalcRectMovement divides speed by this, so at speed 50 a
         /// rectangle covers its whole travel distance in 8 calls.
         /// </summary>
         public const int speedMax = 50;

         // effect import options
         public const string ImportXlights3 = "xLights3";
         public const string ImportXlights4 = "xLights4";
         public const string ImportVixen3 = "Vixen3";



        /// <summary>
        /// Names of installed font families, filled on first need by PopulateFontList and kept for
        /// the instance's lifetime.
        /// </summary>
        private List<string> FontList = new List<string>{};

        /// <summary>
        /// Clears the list first, so calling it again rebuilds the list from FontFamily.Families
        /// instead of appending duplicates.
        /// </summary>
        private void PopulateFontList()
        {
            FontList.Clear();
            foreach (FontFamily ff in FontFamily.Families)
            {
                FontList.Add(ff.Name);
            }            
        }

         /// <summary>
         /// Hook for taking settings from another program's exported effect, named by one of the
         /// Import constants above. The base ignores its arguments, so an effect that does not
         /// override it keeps its current parameters.
         /// </summary>
         public virtual void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)  
         {
             return;
         }

        /// <summary>
         /// adds controls to the parent ScrollableControl for all "e_" properties
         /// </summary>
         public int AddEffectControls(ScrollableControl parent, int maxWidth, int marginLeft = 0, int marginTop = 0)
         {

            // top is the running y position. Every branch adds its controls' height plus a gap,
            // and the final value is returned so the caller can size its container.
            int top = marginTop;
            // Controls are placed in the order reflection returns the properties. Only public
            // instance properties are seen, so an "e_" property must be public to get a control.
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo EffectProp in props)
            {
                
                // only looking for our effect properties 'e_xxxx'
                if (EffectProp.Name.StartsWith("e_"))
                {
                    // Strips the prefix and turns underscores into spaces: "e_Scale_Image" becomes
                    // "Scale Image".
                    string propLabel = EffectProp.Name.Substring(2).Replace("_", " ");
                    
                    // Each branch binds two ways. A PropertiesUpdated handler copies the property
                    // into the control, and the control's change event writes back to the property
                    // at once. No control shows the property's value until PropertiesUpdated is
                    // raised.
                    if (EffectProp.PropertyType == typeof(bool))
                    {
                        CheckBox cb = new CheckBox();
                        cb.Text = propLabel;
                        cb.SetBounds(marginLeft + 3, top, maxWidth, 20);
                        // When this changes Checked, CheckedChanged fires and writes the same
                        // value back to the property, so a refresh leaves the value as it was.
                        this.PropertiesUpdated += (object o, EventArgs e) => { cb.Checked = Convert.ToBoolean(EffectProp.GetValue(this, null)); };
                        cb.CheckedChanged += (object o, EventArgs e) => { EffectProp.SetValue(this, cb.Checked, null); };
                        parent.Controls.Add(cb);
                        top += cb.Height + 7;
                    }
                    // special control for image file to include file picker
                    else if (EffectProp.Name == "e_Picture_File")
                    {
                        Button btnFind = new Button();
                        btnFind.Text = "Choose Picture File";
                        // The button keeps its default height, and the text box goes on the row
                        // below it.
                        btnFind.SetBounds(marginLeft + 3, top, 150, btnFind.Height);
                        parent.Controls.Add(btnFind);
                        top += btnFind.Height + 3;
                        TextBox tb = new TextBox();
                        tb.SetBounds(marginLeft + 3, top, maxWidth, 20);
                        // Read-only, so the path changes only through the file picker, which keeps
                        // the box and the property in step.
                        tb.ReadOnly = true;
                        parent.Controls.Add(tb);
                        top += btnFind.Height + 7;

                        this.PropertiesUpdated += (object o, EventArgs e) => { tb.Text = EffectProp.GetValue(this, null).ToString(); };
                        // The path is written only when the user confirms the dialog; cancelling
                        // leaves both the box and the property unchanged.
                        btnFind.Click += (object o, EventArgs e) =>
                        {
                            OpenFileDialog ofd = new OpenFileDialog();
                            ofd.Filter = "Picture Files (*.jpg, *.png, *.bmp, *.gif, *.tiff)|*.jpg;*.png;*.bmp;*.gif;*.tiff";
                            if (ofd.ShowDialog() == DialogResult.OK)
                            {
                                tb.Text = ofd.FileName;
                                EffectProp.SetValue(this, ofd.FileName, null);
                            }
                        };
                    }
                  
                     // special control for movie file to include file picker
                    else if (EffectProp.Name == "e_Movie_File")
                    {
                        Button btnFind = new Button();
                        btnFind.Text = "Choose Movie File";
                        btnFind.SetBounds(marginLeft + 3, top, 150, btnFind.Height);
                        parent.Controls.Add(btnFind);
                        top += btnFind.Height + 3;
                        TextBox tb = new TextBox();
                        tb.SetBounds(marginLeft + 3, top, maxWidth, 20);
                        tb.ReadOnly = true;
                        parent.Controls.Add(tb);
                        top += btnFind.Height + 7;

                        // Declared outside the handler and captured by it. Each pick opens a new
                        // reader and closes it before the handler returns.
                        AviReader reader;

                        this.PropertiesUpdated += (object o, EventArgs e) => { tb.Text = EffectProp.GetValue(this, null).ToString(); };
                        btnFind.Click += (object o, EventArgs e) =>
                        {
                            OpenFileDialog ofd = new OpenFileDialog();
                            ofd.Filter = "Movie Files (*.avi)|*.avi";
                            if (ofd.ShowDialog() == DialogResult.OK)
                            {
                                // Opening the file serves as a check: the path is accepted only
                                // when the reader reports no error message.
                                reader = new AviReader(ofd.FileName);
                                if (string.IsNullOrEmpty(reader.LastErrorMessage))
                                {
                                    tb.Text = ofd.FileName;
                                    EffectProp.SetValue(this, ofd.FileName, null);
                                }
                                else
                                {
                                    // A file that fails to open leaves the previous path in both
                                    // the box and the property.
                                    MessageBox.Show(reader.LastErrorMessage, "AVI Movie Error");
                                }
                                // Closed whichever way the check went, since this reader only
                                // tests the file; Render opens its own.
                                reader.Close();
                                reader = null;
                            }
                        };
                    }

                     else if (EffectProp.Name == "e_Text")
                    {
                        // The text property holds HTML. It is written from the editor on every
                        // body change and loaded back with setHTML on each refresh.
                        HTMLWYSIWYG.htmlwysiwyg wysiwyg = new HTMLWYSIWYG.htmlwysiwyg();
                        wysiwyg.SetBounds(marginLeft + 3, top, maxWidth, 120); 
                        wysiwyg.ShowFontSizeButton = false;
                        wysiwyg.ShowIndentButton = false;
                        wysiwyg.ShowOutdentButton = false;
                        wysiwyg.ShowNewButton = false;
                        wysiwyg.ShowPrintButton = false;
                        wysiwyg.ShowJustifyButton = false;
                        wysiwyg.ShowSeparators = false;
                        wysiwyg.BodyChanged += (object o, EventArgs e) => { EffectProp.SetValue(this, wysiwyg.getHTML(), null); };
                        this.PropertiesUpdated += (object o, EventArgs e) => { wysiwyg.setHTML(EffectProp.GetValue(this, null).ToString()); };
                        parent.Controls.Add(wysiwyg);
                        top += wysiwyg.Height + 10;
                    }
                    else
                    {
                        // all others that need label

                        // add label   
                        Label label = new Label();
                        // Every remaining type gets a caption at marginLeft, and its editor is
                        // placed 110 pixels further right, at ctlLeft.
                        label.Text = propLabel;
                        label.SetBounds(marginLeft, top, maxWidth, 13);
                        label.AutoSize = true;
                        parent.Controls.Add(label);

                        int ctlLeft = marginLeft + 110;

                         // for enum Type, create combobox
                        if (EffectProp.PropertyType.IsEnum)
                        {
                            // The list shows the enum's names, and the property receives the
                            // selected index. Index and value therefore agree only when the enum's
                            // values run 0, 1, 2 and so on without gaps.
                            ComboBox combo = new ComboBox();
                            combo.DropDownStyle = ComboBoxStyle.DropDownList;
                            combo.Items.AddRange(Enum.GetNames(EffectProp.PropertyType));
                            // The combo keeps its default width unless the space right of ctlLeft
                            // is narrower. In the dialog, maxWidth is 372 and ctlLeft is 120,
                            // which leaves 252.
                            combo.SetBounds(ctlLeft, top, Math.Min(maxWidth - ctlLeft, combo.Width), combo.Height);
                            // Setting SelectedIndex raises SelectedValueChanged, which writes the
                            // index straight back to the property.
                            this.PropertiesUpdated += (object o, EventArgs e) => { combo.SelectedIndex = Convert.ToInt32(EffectProp.GetValue(this, null)); }; ;
                            combo.SelectedValueChanged += (object o, EventArgs e) => { EffectProp.SetValue(this, combo.SelectedIndex, null); };
                            parent.Controls.Add(combo);
                            top += combo.Height + 7;
                        }
                         else if (EffectProp.Name == "e_Font_Name")
                         {
                             // need to load FontList
                             if (FontList.Count == 0) PopulateFontList();
                             // The font list is loaded once per effect instance and reused by
                             // later dialogs.
                             ComboBox combo = new ComboBox();
                             combo.DropDownStyle = ComboBoxStyle.DropDownList;
                             combo.SetBounds(ctlLeft, top, Math.Min(maxWidth - ctlLeft, combo.Width), combo.Height);
                             combo.Items.AddRange(FontList.ToArray());
                             // The selection is matched against the stored font name as a string.
                             this.PropertiesUpdated += (object o, EventArgs e) => { combo.SelectedItem = EffectProp.GetValue(this, null).ToString(); };
                             combo.SelectedValueChanged += (object o, EventArgs e) => { EffectProp.SetValue(this, combo.SelectedItem.ToString(), null); };
                             parent.Controls.Add(combo);
                             top += combo.Height + 7;
                         }
 
                        // for decimal (ex. random color chance - a percent), create NumericUpDown
                        else if (EffectProp.PropertyType == typeof(decimal))
                        {
                            // Only the minimum is set here; the upper limit and the step are the
                            // control's own defaults.
                            NumericUpDown numctl = new NumericUpDown();
                            numctl.Minimum = 0;
                            numctl.SetBounds(ctlLeft, top, Math.Min(maxWidth - ctlLeft, numctl.Width), numctl.Height);
                            // Setting Value raises ValueChanged, which writes the same number
                            // back.
                            this.PropertiesUpdated += (object o, EventArgs e) => { numctl.Value = Convert.ToDecimal(EffectProp.GetValue(this, null)); };
                            numctl.ValueChanged += (object o, EventArgs e) => { EffectProp.SetValue(this, numctl.Value, null); };
                            parent.Controls.Add(numctl);
                            top += numctl.Height + 7;
                        }

                        // for IntRange (start stop values), create range slider
                        else if (EffectProp.PropertyType == typeof(IntRange))
                        {
                            // The IntRange is read from the property once, here. Both handlers
                            // below use this captured variable rather than the property, so if a
                            // different IntRange is later assigned to the property, the slider
                            // does not see it.
                            IntRange range = (IntRange)EffectProp.GetValue(this, null);

                            StartStopSlider slider = new StartStopSlider();
                            slider.Init(range);
                            slider.SetBounds(ctlLeft, top, maxWidth - ctlLeft, 35);

                            // Blue text showing the slider's current values, refreshed by both
                            // handlers below.
                            Label labelValue = new Label();
                            labelValue.ForeColor = Color.Blue;
                            labelValue.Text = slider.ToString();
                            // Placed one caption height below the caption, in the label column to
                            // the left of the slider.
                            labelValue.SetBounds(marginLeft + 5, top + label.Height, maxWidth, 13);
                            labelValue.AutoSize = true;
                            parent.Controls.Add(labelValue);
                            
                            this.PropertiesUpdated += (object o, EventArgs e) => { slider.Update(range); labelValue.Text = slider.ToString(); };
                            slider.ValueChanged += (object o, EventArgs e) => { range.Update(slider); labelValue.Text = slider.ToString(); };

                            parent.Controls.Add(slider);
                            top += slider.Height + 7;
                        }
                    }

                }
            }

            return top;
         }

       
        /// <summary>
        /// Raised to copy property values into every control that AddEffectControls bound. The
        /// dialog raises it when first shown; code that changes properties while a dialog is open
        /// can raise it to refresh the controls.
        /// </summary>
        public event System.EventHandler PropertiesUpdated;
        public virtual void OnPropertiesUpdated(System.EventArgs e)
        {
            // Event will be null if there are no subscribers
            if (PropertiesUpdated != null)
                PropertiesUpdated(this, e);
        }
         
        /// <summary>
        /// Size passed to the latest CalcRectMovement call.
        /// </summary>
        private Size LastRectSize = new Size(-1, -1);
        /// <summary>
        /// Builds the settings dialog but does not show it; the caller shows it and reads
        /// DialogResult, which the OK and Cancel buttons set. The controls write to the properties
        /// while they are edited, so the new values are already in the effect whichever button
        /// closes the dialog.
        /// </summary>
        public Form CreateEffectDialog()
         {
             // create dialog
             Form dlg = new Form();
             dlg.ClientSize = new Size(396, 107);
             // Title from the class name with "Effect" removed, so EffectMovie gives "Movie
             // Effect".
             dlg.Text = GetType().Name.Replace("Effect", "") + " Effect";

             // add all effect controls for properties
             int top = AddEffectControls(dlg, 372, 10, 10);

             // Controls are created with their own defaults; raising PropertiesUpdated on Shown
             // loads the effect's current values into them.
             dlg.Shown += (object o, EventArgs e) => { this.OnPropertiesUpdated(EventArgs.Empty); };

             // fit dialog to size of controls
             top += 15;
             // Height is the controls' bottom, plus 15 of gap, plus 28 for the button row.
             // Controls ending at 200 give top 215, buttons from 215 to 238, and a client height
             // of 243.
             dlg.ClientSize = new Size(dlg.ClientSize.Width, top + 28);

             // add OK/Cancel buttons
             Button btnOk = new Button();
             Button btnCancel = new Button();
             btnOk.Text = "OK";
             btnCancel.Text = "Cancel";
             btnOk.DialogResult = DialogResult.OK;
             btnCancel.DialogResult = DialogResult.Cancel;
             // The buttons end 12 pixels short of the 396-pixel client width (309 + 75 = 384).
             btnOk.SetBounds(228, top, 75, 23);
             btnCancel.SetBounds(309, top, 75, 23);
             // Anchored bottom-right, so they stay in that corner if the form's size changes.
             btnOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
             btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

             dlg.Controls.Add(btnOk);
             dlg.Controls.Add(btnCancel);
             dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
             dlg.StartPosition = FormStartPosition.CenterScreen;
             dlg.MinimizeBox = false;
             dlg.MaximizeBox = false;
             // Escape closes the dialog through the Cancel button.
             dlg.CancelButton = btnCancel;

             return dlg;
         }
        #region Peekaboo

        /// <summary>
        /// The peekaboo cycle runs hidden, revealing, shown, hiding, then back to hidden. Hidden
        /// and shown last for the hold time; the other two last as long as the movement takes.
        /// </summary>
        enum PeekState
        {
            hidden,
            revealing,
            shown,
            hiding
        }

        /// <summary>
        /// Both persist between CalcRectMovement calls; peekabooTicks counts calls since the
        /// current state was entered.
        /// </summary>
        PeekState peekState;
        int peekabooTicks = 0;
        /// <summary>
        /// Movement used on the previous call. It starts as none, so the first call with any other
        /// movement counts as a change and resets.
        /// </summary>
        RectangleMovement LastMovement = RectangleMovement.none;

        /// <summary>
        /// Every state change restarts the tick count, so each hold is measured from the moment the
        /// state was entered.
        /// </summary>
        void SetPeekState(PeekState newState)
        {
            peekState = newState;
            peekabooTicks = 0;
        }

        /// <summary>
        /// Moves on once the hold has elapsed. With a hold of 3, a state entered during one call is
        /// left on the third call after it; with 0 or less it is left at the first check.
        /// </summary>
        void CheckPeekTicks(PeekState nextState, int PeekABoo_Hold_Time)
        {
            if (peekabooTicks >= PeekABoo_Hold_Time)
            {
                SetPeekState(nextState);
            }
        }

        #endregion
        /// <summary>
        /// Phase of the sine wobble in radians. It is carried across calls and reset to zero when
        /// the movement changes.
        /// </summary>
        double WiggleAngle = 0;
        ///
        /// calculate the x/y offset for the current loop based on type of rectangle movement

        protected Point CalcRectMovement(Size size, RectangleMovement move, int speed, int position, int bounce, int PeekABoo_Hold_Time, 
            ref double xOffset, ref double yOffset)
        {
            // Returns where to draw a rectangle of the given size this frame. The caller owns
            // xOffset and yOffset and must pass the same variables on every call, because each
            // call moves them on from their last value. The returned point adds the wobble to
            // them. WiggleAngle and the peekaboo state belong to the instance, so two rectangles
            // moved by one instance share them.
            int distanceX;
            int distanceY;

            int GridHeight = buffer.height;
            int GridWidth = buffer.width;

            switch (move)
            {
                case RectangleMovement.peekaboo_left:
                case RectangleMovement.peekaboo_right:
                    // A peekaboo move travels only the rectangle's own width into view. Other
                    // moves travel the grid width plus the rectangle width, from just off one edge
                    // to just off the other.
                    distanceX = size.Width;
                    break;

                default:
                    distanceX = GridWidth + size.Width;
                    break;
            }

            // Example: speed 25 gives a stepFactor of 0.5. On a 20-wide grid with a 6-wide
            // rectangle, distanceX is 26 and moveX is 0.5 × 26 / 8 = 1.625 pixels, so a left or
            // right pass takes 16 calls.
            double stepFactor = speed / (double)EffectBaseClass.speedMax;
            double moveX = stepFactor * distanceX / 8;

            switch (move)
            {
                case RectangleMovement.peekaboo_bottom:
                case RectangleMovement.peekaboo_top:
                    distanceY = size.Height;
                    break;

                default:
                    distanceY = GridHeight + size.Height;
                    break;
            }

            double moveY = stepFactor * distanceY / 8;

            // Counted on every call, whatever the movement; the reset below puts it back to zero
            // on a change.
            peekabooTicks++;

            // A change makes each branch restart from its start position and puts peekaboo back in
            // hidden.
            bool changed = (move != LastMovement);

            LastMovement = move;
            LastRectSize = size;

            double yByOffset = 0; // bouncing will displace y
            double xByOffset = 0; // bouncing will displace x

            // On the first call of a movement the phase starts at zero. After that it grows each
            // call by stepFactor × 150 / (bounce + 50). Speed 25 with bounce 0 gives 0.5 × 150 /
            // 50 = 1.5 radians, and a larger bounce makes the wobble slower as well as wider.
            if (changed)
            {
                // reset for new effect
                WiggleAngle = 0;

                // reset all peekaboo values
                peekState = PeekState.hidden;
                peekabooTicks = 0;
            }
            else
            {
                // sin angle by # of cols per frame
                WiggleAngle += stepFactor * 150 / (bounce + 50.0);
            }

            // calculate the distance that the move should make in direction of x and y
            double wiggleMovement = (bounce * 0.005 * Math.Sin(WiggleAngle)) + position / 100.0;

            // wiggleMovement is a fraction of the grid. bounce sets a sine amplitude of bounce ×
            // 0.005, and position adds a fixed shift of position / 100. Bounce 0 and position 10
            // give 0.1, which on a 10-high grid shifts a left-moving rectangle by 1 pixel in y.
            // startX and startY centre the rectangle: (20 − 6) / 2 = 7.
            double startX = (GridWidth - size.Width) / 2.0;
            double startY = (GridHeight - size.Height) / 2.0;

            // Used only by the diagonal moves. With w standing for wiggleMovement, up_left and
            // down_right get a wobble of (w × GridHeight, −w × GridWidth), at right angles to the
            // grid diagonal. up_right and down_left get (w × GridWidth, w × GridHeight). With w =
            // 0.1 on a 20×10 grid, these are (1, −2) and (2, 1).
            double hypotenuse = Math.Sqrt((GridHeight * GridHeight) + (GridWidth * GridWidth));
            double angle = Math.Atan2(GridHeight, GridWidth) + Math.PI / 2;

            switch (move)
            {
                case RectangleMovement.left: // move R to L
                    // Once the rectangle is fully past the left edge, or on a change, it jumps to
                    // just off the right edge; otherwise it moves moveX further left.
                    if (xOffset < -size.Width || changed)
                    {
                        xOffset = GridWidth; // start clear at right
                    }
                    else { xOffset = xOffset - moveX; }

                    // y stays centred, and only the wobble moves it.
                    yOffset = startY;
                    yByOffset = GridHeight * wiggleMovement;
                    break;

                case RectangleMovement.right: // move L-R
                    // Mirror of left: the rectangle restarts just off the left edge once it has
                    // passed the right one.
                    if (xOffset > GridWidth || changed)
                    {
                        xOffset = -size.Width; // start clear at left
                    }
                    else { xOffset = xOffset + moveX; }

                    yOffset = startY;
                    yByOffset = GridHeight * wiggleMovement;
                    break;

                // The same pattern on the vertical axis, with x centred and the wobble applied
                // horizontally.
                case RectangleMovement.up: // move bottom-top
                    if (yOffset < -size.Height || changed)
                    {
                        yOffset = GridHeight; // start clear at bottom
                    }
                    else { yOffset = yOffset - moveY; }

                    xOffset = startX;
                    xByOffset = GridWidth * wiggleMovement;
                    break;

                case RectangleMovement.down: // move top-bottom
                    if (yOffset > GridHeight || changed)
                    {
                        yOffset = -size.Height; // start clear at top
                    }
                    else { yOffset = yOffset + moveY; }

                    xOffset = startX;
                    xByOffset = GridWidth * wiggleMovement;
                    break;

                case RectangleMovement.up_left:
                    // A diagonal move restarts at the opposite corner as soon as either coordinate
                    // has left the grid, so the restart comes when the first of the two runs out.
                    if (xOffset < -size.Width || yOffset < -size.Height || changed)
                    {
                        // restart position
                        xOffset = GridWidth;
                        yOffset = GridHeight;
                    }
                    else
                    {
                        xOffset = xOffset - moveX;
                        yOffset = yOffset - moveY;
                    }

                    // See the worked wobble values above the hypotenuse.
                    xByOffset = -hypotenuse * wiggleMovement * Math.Cos(angle);
                    yByOffset = -hypotenuse * wiggleMovement * Math.Sin(angle);
                    break;

                case RectangleMovement.up_right:
                    if (xOffset > GridWidth || yOffset < -size.Height || changed)
                    {
                        // restart position
                        xOffset = -size.Width;
                        yOffset = GridHeight;
                    }
                    else
                    {
                        xOffset = xOffset + moveX;
                        yOffset = yOffset - moveY;
                    }

                    xByOffset = hypotenuse * wiggleMovement * Math.Cos(angle - Math.PI / 2);
                    yByOffset = hypotenuse * wiggleMovement * Math.Sin(angle - Math.PI / 2);
                    break;

                case RectangleMovement.down_left:
                    if (xOffset < -size.Width || yOffset > GridHeight || changed)
                    {
                        // restart position
                        xOffset = GridWidth;
                        yOffset = -size.Height;
                    }
                    else
                    {
                        xOffset = xOffset - moveX;
                        yOffset = yOffset + moveY;
                    }

                    xByOffset = hypotenuse * wiggleMovement * Math.Cos(angle - Math.PI / 2); ;
                    yByOffset = hypotenuse * wiggleMovement * Math.Sin(angle - Math.PI / 2); ;
                    break;

                case RectangleMovement.down_right:
                    if (xOffset > GridWidth || yOffset > GridHeight || changed)
                    {
                        // restart position
                        xOffset = -size.Width;
                        yOffset = -size.Height;
                    }
                    else
                    {
                        xOffset = xOffset + moveX;
                        yOffset = yOffset + moveY;
                    }

                    xByOffset = -hypotenuse * wiggleMovement * Math.Cos(angle);
                    yByOffset = -hypotenuse * wiggleMovement * Math.Sin(angle);
                    break;

                #region Peek A Boo - remember enum-constant-switch
                // The rectangle waits below the grid, then rises until its bottom edge meets the
                // grid's bottom (y = GridHeight − size.Height), holds, and sinks out again. With a
                // 4-high rectangle at speed 25, moveY is 0.5 × 4 / 8 = 0.25, so rising takes 16
                // calls.
                case RectangleMovement.peekaboo_bottom:
                    switch (peekState)
                    {
                        case PeekState.hidden:
                            yOffset = GridHeight;
                            CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
                            break;

                        case PeekState.revealing:
                            yOffset = yOffset - moveY;
                            // Any overshoot is clamped, so the shown state starts exactly at the
                            // resting position.
                            if (yOffset <= GridHeight - size.Height) // can stop now
                            {
                                yOffset = GridHeight - size.Height;
                                SetPeekState(PeekState.shown);
                            }
                            break;

                        case PeekState.shown:
                            yOffset = GridHeight - size.Height;
                            CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
                            break;

                        case PeekState.hiding:
                            yOffset = yOffset + moveY;
                            // Not clamped here; the hidden state sets the exact off-grid position
                            // on the next call.
                            if (yOffset >= GridHeight) // done
                            {
                                SetPeekState(PeekState.hidden);
                            }
                            break;
                    }
                    // Horizontal position stays centred, plus the wobble.
                    xOffset = startX;
                    xByOffset = GridWidth * wiggleMovement;
                    break;

                // Mirror of the bottom case: it waits at y = −size.Height and rests at y = 0.
                case RectangleMovement.peekaboo_top:
                    switch (peekState)
                    {
                        case PeekState.hidden:
                            yOffset = -size.Height;
                            CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
                            break;

                        case PeekState.revealing:
                            yOffset = yOffset + moveY;
                            if (yOffset >= 0)
                            {
                                yOffset = 0;
                                SetPeekState(PeekState.shown);
                            }
                            break;

                        case PeekState.shown:
                            yOffset = 0;
                            CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
                            break;

                        case PeekState.hiding:
                            yOffset = yOffset - moveY;
                            if (yOffset <= -size.Height) // done
                            {
                                SetPeekState(PeekState.hidden);
                            }
                            break;
                    }
                    xOffset = startX;
                    xByOffset = GridWidth * wiggleMovement;
                    break;

                // It waits at x = −size.Width and rests with its left edge at x = 0; the wobble is
                // vertical.
                case RectangleMovement.peekaboo_left:
                    switch (peekState)
                    {
                        case PeekState.hidden:
                            xOffset = -size.Width;
                            CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
                            break;

                        case PeekState.revealing:
                            xOffset = xOffset + moveX;
                            if (xOffset >= 0)
                            {
                                xOffset = 0;
                                SetPeekState(PeekState.shown);
                            }
                            break;

                        case PeekState.shown:
                            xOffset = 0;
                            CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
                            break;

                        case PeekState.hiding:
                            xOffset = xOffset - moveX;
                            if (xOffset <= -size.Width) // done
                            {
                                SetPeekState(PeekState.hidden);
                            }
                            break;
                    }
                    yOffset = startY;
                    yByOffset = GridHeight * wiggleMovement;
                    break;

                // It waits at x = GridWidth and rests at x = GridWidth − size.Width; the wobble is
                // vertical.
                case RectangleMovement.peekaboo_right:

                    switch (peekState)
                    {
                        case PeekState.hidden:
                            xOffset = GridWidth;
                            CheckPeekTicks(PeekState.revealing, PeekABoo_Hold_Time);
                            break;

                        case PeekState.revealing:
                            xOffset = xOffset - moveX;
                            if (xOffset <= GridWidth - size.Width) // can stop now
                            {
                                xOffset = (GridWidth - size.Width);
                                SetPeekState(PeekState.shown);
                            }
                            break;

                        case PeekState.shown:
                            xOffset = GridWidth - size.Width;
                            CheckPeekTicks(PeekState.hiding, PeekABoo_Hold_Time);
                            break;

                        case PeekState.hiding:
                            xOffset = xOffset + moveX;
                            if (xOffset >= GridWidth) // done
                            {
                                SetPeekState(PeekState.hidden);
                            }
                            break;
                    }
                    yOffset = startY;
                    yByOffset = GridHeight * wiggleMovement;
                    break;
                #endregion

                // Any other movement, none included, keeps the rectangle centred with only a
                // vertical wobble.
                default:
                    xOffset = startX;
                    yOffset = startY;
                    yByOffset = GridHeight * wiggleMovement;
                    break;
            }

            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
            // neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Point(Convert.ToInt32(xOffset + xByOffset), Convert.ToInt32(yOffset + yByOffset));
        }
    }
    #region Movie Effect

    /// <summary>
    /// Plays an AVI file into the effect buffer, one movie frame per tick.
    /// </summary>
    sealed class EffectMovie : JalneVia
    {
        private AviReader reader;

        public string e_Movie_File { get; set; }
        public bool e_Scale_Image { get; set; }
        public bool e_Full_Length { get; set; }

        public override string Parms2String()
        {
            // Only the path is escaped; the two flags are "True" or "False", which contain no
            // separator.
            return Uri.EscapeDataString(e_Movie_File) + parmsep + e_Scale_Image.ToString() + parmsep + e_Full_Length.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Defaults come first, so a string with fewer than three fields leaves the rest at
            // their defaults. An empty string still splits into one empty field, giving an empty
            // path.
            ResetParms();
            string[] Parms = parmString.Split(parmsepch);
            if (Parms.Length > 0) e_Movie_File = Uri.UnescapeDataString(Parms[0]);
            // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
            // on anything else.
            if (Parms.Length > 1) e_Scale_Image = Convert.ToBoolean(Parms[1]);
            if (Parms.Length > 2) e_Full_Length = Convert.ToBoolean(Parms[2]);
        }

        public override void ResetParms()
        {
            e_Movie_File = string.Empty;
            e_Scale_Image = true;
            e_Full_Length = false;
        }

        /// <summary>
        /// The movie keeps no per-run state of its own. The reader is tied to the file name and
        /// reopened in Render when that name changes.
        /// </summary>
        public override void ResetState(bool newEffect)
        {
            // nothing needed here
        }

        public override int MaxColorsUsed
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Path the reader was last opened for with success. When it differs from e_Movie_File,
        /// Render opens the file again.
        /// </summary>
        string LastFileName = string.Empty;

        public override void Render()
        {
            // Cleared first, so an empty or missing path, or a tick past the last frame, leaves a
            // blank frame.
            buffer.Clear();
            // This check runs outside the try, so e_Movie_File must not be null; ResetParms and
            // String2Parms always set it.
            if (e_Movie_File.Length == 0) return;
            if (!File.Exists(e_Movie_File)) return;
            try
            {
                // The reader is reused while the path stays the same, so the file is not reopened
                // every frame.
                if (e_Movie_File != LastFileName)
                {
                    if (reader != null) 
                    {
                        reader.Close();
                        reader = null;
                    }
                    reader = new AviReader(e_Movie_File);
                    // An error message from the reader counts as a failed open. Clearing
                    // LastFileName makes the next Render try the file again.
                    if (string.IsNullOrEmpty(reader.LastErrorMessage))
                    { 
                        LastFileName = e_Movie_File;
                    }
                    else
                    {
                        LastFileName = string.Empty;
                        reader.Close();
                        reader = null;
                    }
                }
                
                // With e_Full_Length set, the buffer's AbsoluteTick is the frame number; otherwise
                // its EffectTick is. Each tick shows one frame.
                long nextFrame = (e_Full_Length)?buffer.AbsoluteTick:buffer.EffectTick;
                // A tick past the last frame leaves the cleared buffer, so the movie does not
                // loop.
                if (reader != null && nextFrame < reader.FrameCount)
                {
                    // Seeks only when the reader is not already at the wanted frame.
                    if (reader.FrameNumber != nextFrame) reader.SeekFrame(nextFrame);        
                    if (reader.ReadMovieFrame(true))
                    {
                        // Scaling stretches the frame to exactly the buffer's width and height,
                        // whatever its aspect ratio. Otherwise the frame is copied at its own
                        // size, with its top-left corner at buffer position 0,0.
                        if (e_Scale_Image)
                        {
                            // The scaled copy is created on every frame, and released once copied.
                            using (Bitmap scaled = new Bitmap(reader.CurrentBitmap, buffer.width, buffer.height)) buffer.LoadBitmap(scaled);
                        }
                        else 
                        {
                            buffer.LoadBitmapOffset(reader.CurrentBitmap, 0, 0);
                        }
                    }
                    else
                    {
                        // A failed read closes the reader but leaves LastFileName as it is, so
                        // Render does not reopen the file until e_Movie_File changes.
                        reader.Close();
                        reader = null;
                    }
                }
            }
            catch (System.Exception )
            {
            }
        }
        /// <summary>
        /// Closes the reader before the base drops the buffer. The null check covers a reader that
        /// was never opened or is already closed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            base.Dispose(disposing);
        }
    }
    #endregion

    #region Base Classes

    /// <summary>
    /// Intermediate base that supplies Author to the effects deriving from it. Because it is
    /// abstract, CreateEffect never creates it.
    /// </summary>
    abstract class JalneVia : EffectBaseClass
    {
        public override string Author()
        {
            return "Light-O-Rama";
        }
    }
 

    #endregion
}
