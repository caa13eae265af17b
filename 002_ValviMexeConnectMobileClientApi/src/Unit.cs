/*
 * Optional device fields for a patch. Nullable numbers and strings stay null when unset, and
 * Address is marked Ignore true because the named argument overrides the constructor's false.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	public class Unit
	{
		[Body("Address", false, Ignore = true)]
		public Address Address { get; set; }

		[Body("companyId", false)]
		public int? CompanyId { get; set; }

		[Body("note", false)]
		public string Note { get; set; }

		[Body("phoneNumber", false)]
		public string PhoneNumber { get; set; }

		[Body("SoftwareVersionMajor", false)]
		public int? SoftwareVersionMajor { get; set; }

		[Body("SoftwareVersionMinor", false)]
		public int? SoftwareVersionMinor { get; set; }

		[Body("HardwareVersion", false)]
		public int? HardwareVersion { get; set; }

		[Body("IMEI", false)]
		public string IMEI { get; set; }
	}
}
