using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>Einfuegeposition relativ zu einem Knoten</summary>
public enum TreeGridAttachMode { amBefore, amAfter, amFirstChild, amLastChild }
