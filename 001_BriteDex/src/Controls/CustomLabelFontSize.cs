using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// A Label whose Android renderer sets the text size in sp.
    /// </summary>
    public class CustomLabelFontSize : Label
    {
    }
}
