/*
 * Result codes of native core calls; CR_OK is 0 and each failure code follows from 1 upward.
 */
namespace Zentevik.Native
{
	public enum CoreResult
	{
		CR_OK = 0,
		CR_FAILED,
		CR_INVALID_HANDLE,
		CR_INVALID_ARG,
		CR_NOT_FOUND,
		CR_OUT_OF_MEMORY,
		CR_NOT_SUPPORTED,
	}
}
