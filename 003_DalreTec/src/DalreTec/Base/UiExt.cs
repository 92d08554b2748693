/*
 * An extension that shows or hides a control together with its parent, when that parent's name is
 * the control's name plus "_Margin".
 */
using System.Windows.Forms;

namespace DalreTec.Base;

public static class UiExt
{
    // blendet ein Control inkl. eventuellem _Margin-Elternsteuerelement ein/aus
    public static void SetVisible(this Control c, bool visible)
    {
        var parent = c.Parent;
        if (parent != null && parent.Name == c.Name + "_Margin")
        {
            parent.Visible = visible;
        }
        c.Visible = visible;
    }
}
