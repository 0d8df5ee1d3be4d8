// Plain stand-in for the base form of the SelroVoControls library, which can't be had.
namespace SelroVoControls
{
    public class FormBase : System.Windows.Forms.Form
    {
    }
}
