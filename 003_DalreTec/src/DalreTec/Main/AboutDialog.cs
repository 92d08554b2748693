/*
 * Shows program information: the caller sets ExePath and UserName before showing the dialog, and
 * on Shown those values and the executable's four-part version are copied into labels.
 */
using DalreTec.Base;
using DalreTec.Setup;

namespace DalreTec.Main;

public partial class AboutDialog : BaseDialog
{
    public string ExePath = "";
    public string UserName = "";

    public AboutDialog()
    {
        BuildControls();
        Inf_OK.Click += (_, _) => Close();
        Shown += FormShow;
        AcceptButton = Inf_OK;
        ((Form)this).CancelButton = Inf_OK;
    }

    private void FormShow(object? sender, EventArgs e)
    {
        var AssemblyInfo = SetupUpdateForm.GetProductVersion(Application.ExecutablePath);
        Label9.Text = UserName;
        Label2.Text = string.Format("{0}.{1}.{2}.{3}", AssemblyInfo.Major, AssemblyInfo.Minor, AssemblyInfo.Release, AssemblyInfo.Build);
        DBPathBox.Text = ExePath;
    }
}
