using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenriVel.PixelEditor;

// Windows Forms under Mono keeps one UI state for the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenriVelPixelEditor.Tests
{
    public class WelcomeTests
    {
        [Fact]
        public void LoadedWindowShowsTheHelpText()
        {
            using (FormWelcome form = new FormWelcome())
            {
                form.Show();
                string text = form.Controls.OfType<RichTextBox>().Single().Text;
                Assert.StartsWith("Welcome to the ", text);
                Assert.Contains("How do I create a preview?", text);
                Assert.DoesNotContain("\\par", text);
            }
        }
    }
}
