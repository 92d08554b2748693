/*
 * Discipline status values; dsClosed is 2, leaving 1 unnamed, and dsRejected is 3.
 */
namespace DalreTec.Disciplines
{
	public enum DisciplineStatus { dsOpen, dsClosed = 2, dsRejected }
}
