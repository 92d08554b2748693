/*
 * Process kinds and station node kinds from area through station to revision.
 */
namespace DalreTec.Works
{
	public enum ProcessType { ptUndefined, ptDefault, ptSpecial }
	public enum StationNodeType { ntUnknown, ntArea, ntStation, ntRevision }
}
