/*
 * Distinguishes menu tree nodes that stand for a module from those for a view.
 */
namespace DalreTec.Main
{
	public enum MenuNodeType { ntModule, ntView }
}
