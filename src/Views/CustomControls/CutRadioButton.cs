using System.Windows.Controls;

namespace DAction360D.Views.CustomControls
{
    /// <summary>
    /// The radio button of a view mode (cut) in the player control.
    /// </summary>
    public class CutRadioButton : RadioButton
    {
    }
}
