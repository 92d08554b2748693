/*
 * Data holders for a report script's parse tree and tokens: ScriptNode keeps position, text, value
 * and child lists, enumerates its subtree and reports constancy.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zentevik.Report
{
public class ScriptNode
{
    public ScriptNodeKind Kind;
    public IEnumerable<ScriptNode> All()
    {
        yield return this;
        foreach (ScriptNode Child in Items) {
            foreach (ScriptNode Item in Child.All()) yield return Item;
        }
    }
    public int Depth = 1;
    public int Line;
    public int Column;
    public string Text = "";
    public object? Value;
    public List<ScriptNode> Items = new List<ScriptNode>();
    public List<string> Names = new List<string>();
    public List<ScriptNode> Body = new List<ScriptNode>();
    public List<ScriptNode> Else = new List<ScriptNode>();
    public HashSet<string> Locals = new HashSet<string>();

    /// <summary>
    /// A node is constant only when neither it nor any node reached through Items is a name or
    /// call; Body and Else are not checked.
    /// </summary>
    public bool IsConstant { 
        get { 
            return Kind != ScriptNodeKind.nkName && Kind != ScriptNodeKind.nkCall && Items.All(I => I.IsConstant);
        }
    }
}

internal class ScriptToken
{
    public int Line;
    public int Column;
    public string Text = "";
    public ScriptTokenKind Kind;
    public object? Value;
}
}
