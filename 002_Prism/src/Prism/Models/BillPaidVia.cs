/*
 * How a bill was paid; Unknown = 0 is what an unset field holds.
 */
namespace Prism.Models {

	public enum BillPaidVia {
		Unknown = 0,
		Prism = 1,
		Direct = 2,
		DirectAutomatic = 3,
		DirectScheduled = 4
	}

}
