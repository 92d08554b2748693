/*
 * Abstract form base whose subclasses supply a title through GetTitle.
 */
using Zentevik.Connector;
namespace DalreTec.Base;
public abstract class SetupForm : BaseForm
{
    public abstract string GetTitle();
}
