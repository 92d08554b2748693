/*
 * Evaluation fields, vendor kinds and constant weights, lower and upper bounds and page indices
 * used for ratings.
 */
namespace DalreTec.Ratings
{
	public enum EvaluationField { ecDetected, ecRejected, ecReported, ecSMRs, ecDMRs, ecDel8Ds, ecMiss8Ds, ec8Dperf, ecHours }
	public enum VendorType { vtInternal, vtExternal }

	public static class EvaluationConst
	{
		/// <summary>
		/// The eight weights sum to 100 (25+10+15+10+15+5+10+10); each weighted criterion has
		/// E_MIN_ and E_MAX_ bounds under the same suffix, and E_PAGE_ values index three pages.
		/// </summary>
		public const int
			E_WEIGHT_PPM       = 25,
			E_WEIGHT_RPPM      = 10,
			E_WEIGHT_COUNT_SMR = 15,
			E_WEIGHT_COUNT_DMR = 10,
			E_WEIGHT_DOCS_MISSING = 15,
			E_WEIGHT_DOCS_DELAYED =  5,
			E_WEIGHT_DOCS_CONTENT = 10,
			E_WEIGHT_HOURS_SORTED = 10,
			E_MIN_PPM          = 81,
			E_MIN_RPPM         = 6,
			E_MIN_COUNT_SMR    = 1,
			E_MIN_COUNT_DMR    = 1,
			E_MIN_DOCS_MISSING = 1,
			E_MIN_DOCS_DELAYED = 1,
			E_MIN_DOCS_CONTENT = 75,
			E_MIN_HOURS_SORTED = 6,
			E_MAX_PPM          = 1000,
			E_MAX_RPPM         = 90,
			E_MAX_COUNT_SMR    = 5,
			E_MAX_COUNT_DMR    = 5,
			E_MAX_DOCS_MISSING = 3,
			E_MAX_DOCS_DELAYED = 3,
			E_MAX_DOCS_CONTENT = 1,
			E_MAX_HOURS_SORTED = 25,
			E_PAGE_MAIN = 0, E_PAGE_REJECTS = 1, E_PAGE_PENALTIES = 2;
	}
}
