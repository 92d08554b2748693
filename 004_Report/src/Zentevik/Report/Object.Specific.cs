namespace Zentevik.Report
{
	/// <summary>Parameter control kind.</summary>
	public enum ParameterKind
	{
		/// <summary>
		/// Members are numbered in declaration order, so inserting one shifts every later value.
		/// </summary>
		pkText = 0,
		pkNumber,
		pkDate,
		pkCheck,
		pkChoice,
		pkList,
		pkButton,
	}
	/// <summary>Role of a parameter in query SQL.</summary>
	public enum ParameterUse
	{
		puQuery = 0,
		puInput,
	}
	/// <summary>Symbology of a code object.</summary>
	public enum CodeKind
	{
		ckBarcode = 0,
		ckQRCode,
		ckDataMatrix,
	}
}
