/*
 * Declares text roles and a callback whose ref string lets a handler replace a TreeGridNode's text
 * for each role.
 */
using System.Windows.Forms;

using Zentevik.Controls;

namespace DalreTec.Module
{
	public enum NiceViewType
	{
		nvTitle,
		nvCaption,
		nvCategory,
		nvComment,
		nvValue,
	}
	public delegate void NiceViewGetTextEvent(object sender, TreeGridNode node, NiceViewType niceType, ref string text);
}
