using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>Art des Codes: Strichcode, QR-Code oder Matrix-Code</summary>
public enum ScancodeKind { scBar, scQR, scMatrix }
