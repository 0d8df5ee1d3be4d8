using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Shows the effect's dialog; its Shown event fills the controls from the effect.
        /// </summary>
        static Form ShowDialog(string name, string settings, out EffectBaseClass effect)
        {
            effect = EffectFactory.CreateEffect(name);
            effect.String2Parms(settings);
            Form dialog = effect.CreateEffectDialog();
            // Show alone does not fill the controls; pumping messages lets the Shown event run
            // before the test reads them.
            dialog.Show();
            Application.DoEvents();
            return dialog;
        }

        internal static void DoubleClick(Control control)
        {
            // OnDoubleClick is protected, so it is called through reflection to raise DoubleClick
            // without sending any mouse messages.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void DialogShowsTheSettingsAndWritesChangesBack()
        {
            EffectBaseClass effect;
            using (Form dialog = ShowDialog("Bars", "down,R2R4,True,False,30", out effect))
            {
                Assert.Equal("Bars Effect", dialog.Text);
                ComboBox direction = dialog.Controls.OfType<ComboBox>().Single();
                // The items are the enum names in declaration order, so an enum value cast to int
                // is its item's index.
                Assert.Equal(Enum.GetNames(typeof(BarsDirection)), direction.Items.Cast<string>());
                Assert.Equal("down", direction.SelectedItem);
                CheckBox[] boxes = dialog.Controls.OfType<CheckBox>().ToArray();
                Assert.Equal(new[] { "Highlight", "Show 3D" }, boxes.Select(box => box.Text));
                Assert.Equal(new[] { true, false }, boxes.Select(box => box.Checked));
                StartStopSlider[] sliders = dialog.Controls.OfType<StartStopSlider>().ToArray();
                // A range "R2R4" reads as "2 to 4", and a single number such as "30" as that
                // number alone.
                Assert.Equal(new[] { "2 to 4", "30" }, sliders.Select(slider => slider.ToString()));
                Assert.Contains(dialog.Controls.OfType<Label>(), label => label.Text == "2 to 4");
                // OK comes before Cancel in the control order.
                Assert.Equal(new[] { DialogResult.OK, DialogResult.Cancel }, dialog.Controls.OfType<Button>().Select(button => button.DialogResult).ToArray());

                direction.SelectedIndex = (int)BarsDirection.left;
                boxes[0].Checked = false;
                // A double-click locks the range at its start.
                DoubleClick(sliders[0]);
                // The changes reach the effect at once, without pressing OK; the locked range
                // "R2R4" keeps only its start, 2.
                Assert.Equal("left,2,False,False,30", effect.Parms2String());
                Assert.Contains(dialog.Controls.OfType<Label>(), label => label.Text == "2");
            }
        }

        [Fact]
        public void NumberAndFontControlsShowAndWriteTheirSettings()
        {
            string[] fonts = FontFamily.Families.Select(family => family.Name).ToArray();
            EffectBaseClass effect;
            // Settings are comma separated, so the font name is URL-escaped. Starting at the last
            // family and then choosing index 0 gives a real change whenever more than one family
            // is installed.
            using (Form dialog = ShowDialog("Countdown", "7," + Uri.EscapeDataString(fonts.Last()) + ",75,0", out effect))
            {
                NumericUpDown seconds = dialog.Controls.OfType<NumericUpDown>().Single();
                ComboBox font = dialog.Controls.OfType<ComboBox>().Single();
                Assert.Equal(7, seconds.Value);
                // The combo lists every installed family in FontFamily.Families order.
                Assert.Equal(fonts, font.Items.Cast<string>());
                Assert.Equal(fonts.Last(), font.SelectedItem);

                seconds.Value = 9;
                font.SelectedIndex = 0;
                Assert.Equal("9," + Uri.EscapeDataString(fonts[0]) + ",75,0", effect.Parms2String());
            }
        }

        [Theory]
        [InlineData("Picture", "Choose Picture File")]
        [InlineData("Movie", "Choose Movie File")]
        public void FileSettingHasAChooserAndShowsTheFile(string name, string buttonText)
        {
            EffectBaseClass effect;
            using (Form dialog = ShowDialog(name, "%2Ftmp%2Fshow.file,False", out effect))
            {
                Assert.Contains(dialog.Controls.OfType<Button>(), button => button.Text == buttonText);
                TextBox file = dialog.Controls.OfType<TextBox>().Single();
                Assert.True(file.ReadOnly);
                // The setting holds the escaped path, and the read-only box shows it unescaped.
                Assert.Equal("/tmp/show.file", file.Text);
            }
        }

        [Fact]
        public void TextIsEditedInTheHtmlEditor()
        {
            EffectBaseClass effect;
            using (Form dialog = ShowDialog("Text", "%3Cb%3EHi%3C%2Fb%3E", out effect))
            {
                HTMLWYSIWYG.htmlwysiwyg editor = dialog.Controls.OfType<HTMLWYSIWYG.htmlwysiwyg>().Single();
                Assert.Equal("<b>Hi</b>", editor.getHTML());
                editor.Controls.OfType<TextBox>().Single().Text = "Bye";
                // Typing into the editor's inner text box writes back at once. Only the prefix is
                // checked because the other settings follow.
                Assert.StartsWith("Bye,", effect.Parms2String());
            }
        }
    }
}
