/*
 * Node kinds for error lists and layout choices for grid views.
 */
namespace DalreTec.Module
{
	public enum ErrorNodeType { ntFolder, ntNode }
	public enum GridViewLayout { gmlDefault, gmlCustom, gmlDialog }
}
