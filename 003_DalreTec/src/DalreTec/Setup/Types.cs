/*
 * Distinguishes program group entries from single program entries in setup data.
 */
namespace DalreTec.Setup
{
	public enum DalretecProgramDataType { dtGroup, dtProgram }
}
