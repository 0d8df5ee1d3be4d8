/*
 * Checks effect settings as text. Each effect's settings must survive a round trip through its
 * comma-separated parameter string, and the factory's helper strings must parse back. Settings
 * imported from the ImportXlights3 source must map onto the effect's own fields, while those from
 * another source leave the defaults alone. Effects are created by name through EffectFactory, and
 * every check compares Parms2String output.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Every case sets each field away from its default. Ranges are written as
        /// "R&lt;start&gt;R&lt;end&gt;", and text is percent-encoded (%2C comma, %2F slash, %20
        /// space) so that commas in paths or text do not split fields.
        /// </summary>
        [Theory]
        [InlineData("None", "")]
        [InlineData("Bars", "block_left,R1R5,True,True,R10R40")]
        [InlineData("Butterfly", "corner,R2R8,4,reverse,90,R5R45,palette")]
        [InlineData("ColorWash", "center_off,bottom_to_top")]
        [InlineData("Countdown", "7,DejaVu%20Sans,R20R90,-10")]
        [InlineData("Curtain", "right,close_then_open,R2R8,repeat_at_speed,30")]
        [InlineData("Fire", "R20R90,180")]
        [InlineData("Fireworks", "R5R50,70,R2R9,60,cross,all_at_beginning")]
        [InlineData("Garland", "3,R10R60,once_fit_to_duration,30,right_to_left")]
        [InlineData("Meteors", "range,R5R20,40,icicles,R0R10,33")]
        [InlineData("Movie", "%2Ftmp%2Fa%2Cb.avi,False,True")]
        [InlineData("Picture", "%2Ftmp%2Fp.png,False,peekaboo_top,-20,R5R50,30,R10R20")]
        [InlineData("Pinwheel", "5,R1R9,-3,inner_and_outer,True,40,R50R150,-10,R0R20")]
        [InlineData("Snowflakes", "R2R10,3,-4,R10R30")]
        [InlineData("Spirals", "3,right_to_left,R-20R20,60,10,True,True,R5R25")]
        [InlineData("Text", "Hello%2C%20world,R30R70,up_left,-10,20,R0R40,33")]
        public void SettingsStringReadsBackTheSame(string name, string settings)
        {
            EffectBaseClass effect = EffectFactory.CreateEffect(name);
            // Proving first that the defaults differ shows String2Parms really changed every
            // field; "None" has no fields, so it skips this.
            if (settings.Length > 0) Assert.NotEqual(settings, effect.Parms2String());
            effect.String2Parms(settings);
            Assert.Equal(settings, effect.Parms2String());
        }

        [Fact]
        public void ShortSettingsStringKeepsTheDefaultsForTheRest()
        {
            EffectBaseClass effect = EffectFactory.CreateEffect("Bars");
            effect.String2Parms("block_left,R1R5,True,True,R10R40");
            // This string sets only the first two fields. The rest fall back to their defaults,
            // not to the values from the previous call, so the output has False,False,12 where the
            // first string had True,True,R10R40.
            effect.String2Parms("down,3");
            Assert.Equal("down,3,False,False,12", effect.Parms2String());
        }

        [Fact]
        public void FactoryStringsAreWhatTheEffectsReadBack()
        {
            // MovieParms has to encode the comma in the path; the effect then holds the decoded
            // path in e_Movie_File, read here through reflection.
            string movie = EffectFactory.MovieParms("/tmp/a,b.avi", false, true);
            EffectBaseClass effect = EffectFactory.CreateEffect("Movie");
            effect.String2Parms(movie);
            Assert.Equal("/tmp/a,b.avi", effect.GetType().GetProperty("e_Movie_File").GetValue(effect));
            Assert.Equal(movie, effect.Parms2String());

            EffectBaseClass none = EffectFactory.CreateEffect("None");
            none.String2Parms(EffectFactory.NoneParms());
            Assert.Equal(EffectFactory.NoneParms(), none.Parms2String());
        }

        /// <summary>
        /// Each case gives the imported keys as '|'-separated key=value pairs and the parameter
        /// string expected afterwards. Keys left out keep their defaults, checkboxes 1/0 become
        /// True/False, and choices become lower-case words joined by underscores, such as
        /// "Alternate Left" to block_left. Several values are not copied as given: SLIDER_Speed=10
        /// yields 25 for Bars, and Pinwheel twist -180 yields -5.
        /// </summary>
        [Theory]
        [InlineData("Bars", "CHOICE_Bars_Direction=Alternate Left|SLIDER_Bars_BarCount=3|CHECKBOX_Bars_Highlight=1|CHECKBOX_Bars_3D=0|SLIDER_Speed=10", "block_left,3,True,False,25")]
        [InlineData("Butterfly", "CHOICE_Butterfly_Colors=Palette|CHOICE_Butterfly_Direction=Reverse|SLIDER_Butterfly_Style=5|SLIDER_Butterfly_Chunks=4|SLIDER_Butterfly_Skip=3|SLIDER_Speed=4", "corner,4,3,reverse,0,10,palette")]
        [InlineData("ColorWash", "CHECKBOX_ColorWash_HFade=1|CHECKBOX_ColorWash_VFade=0", "center_on,full")]
        [InlineData("Countdown", "TEXTCTRL_Text_Line1=10|SLIDER_Text_Position1=70", "10,Arial,75,20")]
        [InlineData("Curtain", "CHOICE_Curtain_Edge=right|CHOICE_Curtain_Effect=open then close|SLIDER_Curtain_Swag=3|SLIDER_Speed=20|CHECKBOX_Curtain_Repeat=1", "right,open_then_close,3,repeat_at_speed,20")]
        [InlineData("Fire", "SLIDER_Fire_Height=40|SLIDER_Fire_HueShift=50", "40,180")]
        [InlineData("Fireworks", "SLIDER_Fireworks_Number_Explosions=2|SLIDER_Fireworks_Count=70|SLIDER_Fireworks_Velocity=5|SLIDER_Fireworks_Fade=40", "1,70,5,40,normal,continuous")]
        [InlineData("Garland", "SLIDER_Garlands_Type=2|SLIDER_Garlands_Spacing=10|SLIDER_Speed=20", "2,10,once_at_speed,20,bottom_to_top")]
        [InlineData("Meteors", "CHOICE_Meteors_Type=Range|CHOICE_Meteors_Effect=Icicles|SLIDER_Meteors_Count=5|SLIDER_Meteors_Length=30|SLIDER_Meteors_Swirl_Intensity=4|SLIDER_Speed=20", "range,5,30,icicles,4,50")]
        [InlineData("Picture", "TEXTCTRL_Pictures_Filename=/p.png|SLIDER_Speed=10|CHOICE_Pictures_Direction=peekaboo 90", "%2Fp.png,False,peekaboo_left,0,10,0,25")]
        [InlineData("Pinwheel", "SLIDER_Pinwheel_Arms=5|SLIDER_Pinwheel_Thickness=99|SLIDER_Pinwheel_Twist=-180|CHECKBOX_Pinwheel_Rotation=1|SLIDER_Speed=10", "5,10,-5,color_per_arm,True,25,100,0,0")]
        [InlineData("Snowflakes", "SLIDER_Snowflakes_Count=8|SLIDER_Snowflakes_Type=0|SLIDER_Speed=10|SLIDER_Snowstorm_Count=3", "8,5,-8,25")]
        [InlineData("Spirals", "SLIDER_Spirals_Count=3|SLIDER_Speed=10|SLIDER_Spirals_Direction=-1|SLIDER_Spirals_Rotation=-40|SLIDER_Spirals_Thickness=70|CHECKBOX_Spirals_Blend=1|CHECKBOX_Spirals_3D=0|CHECKBOX_Spirals_Grow=1|CHECKBOX_Spirals_Shrink=1", "3,right_to_left,-40,70,15,True,False,25")]
        [InlineData("Text", "TEXTCTRL_Text_Line1=Hi|SLIDER_Speed=10|SLIDER_Text_Position1=30|CHOICE_Text_Dir1=wavey L-R/up-down", "Hi,50,left,-20,10,50,25")]
        [InlineData("Text", "TEXTCTRL_Text_Line1=Hi|SLIDER_Speed=10", "Hi,50,none,0,10,0,25")]
        public void ImportedXlights3SettingsBecomeTheEffectsOwn(string name, string imported, string expected)
        {
            EffectBaseClass effect = EffectFactory.CreateEffect(name);
            // ToDictionary throws on a repeated key, so each setting name may appear only once; a
            // value may not contain '|' or '='.
            Dictionary<string, string> settings = imported.Split('|').Select(s => s.Split('=')).ToDictionary(kv => kv[0], kv => kv[1]);
            effect.ImportParms(EffectBaseClass.ImportXlights3, settings);
            Assert.Equal(expected, effect.Parms2String());
        }

        [Fact]
        public void OtherProgramsSettingsAreNotImported()
        {
            EffectBaseClass effect = EffectFactory.CreateEffect("Bars");
            string defaults = effect.Parms2String();
            // Settings tagged ImportVixen3 are ignored, so the string still matches the defaults.
            effect.ImportParms(EffectBaseClass.ImportVixen3, new Dictionary<string, string> { { "CHOICE_Bars_Direction", "down" } });
            Assert.Equal(defaults, effect.Parms2String());
        }
    }
}
