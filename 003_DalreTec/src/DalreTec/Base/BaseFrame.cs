/*
 * User-control counterpart of BaseForm. It applies the same default font and library styling, and
 * carries a Connector and SettingsFile whose virtual setters let derived frames react when either
 * is assigned.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using System.ComponentModel;
namespace DalreTec.Base;

[DesignerCategory("Code")]
public abstract class BaseFrame : UserControl
{
    private Connector _connector;
    private SettingsFile _settingsFile;

    protected BaseFrame()
    {
        var initialFont = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point);

        Font = initialFont;
        AcStyleManager.Apply(this);
    }

    public Connector Connector
    {
        get => _connector;
        set => SetConnector(value);
    }

    public SettingsFile SettingsFile
    {
        get => _settingsFile;
        set => SetSettingsFile(value);
    }

    protected virtual void SetConnector(Connector connector)
    {
        _connector = connector;
    }

    protected virtual void SetSettingsFile(SettingsFile settingsFile)
    {
        _settingsFile = settingsFile;
    }
}
