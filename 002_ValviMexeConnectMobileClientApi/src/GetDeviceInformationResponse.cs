/*
 * Device information read from JSON. Its getters replace a missing address or company with empty
 * placeholders, and its version bytes are combined into Version values.
 */
using System;
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	public class GetDeviceInformationResponse
	{
		[JsonProperty(PropertyName = "configChanged")]
		public bool ConfiurationChanged { get; set; }
		private Address address;
		[JsonProperty(PropertyName = "Address")]
		public Address Address
		{
			get
			{
				// Never returns null: a missing or null address becomes an empty Address, which is
				// then kept.
				address = address ?? new Address();
				return address;
			}
			set { address = value; }
		}

		[JsonProperty(PropertyName = "CompanyId")]
		public int? CompanyId { get; set; }

		private Company currentCompany;
		[JsonProperty(PropertyName = "Company")]
		public Company CurrentCompany
		{
			get
			{
				// The placeholder company has Id -1 and an empty name; creating it here leaves
				// CompanyId untouched.
				currentCompany = currentCompany ?? new Company()
				{
					Id = Company.NullId, Name = ""
				};

				return currentCompany;
			}
			set
			{
				currentCompany = value;
				// Keeps CompanyId in step with the company: null gives null, and a company with no
				// id gives -1.
				CompanyId = currentCompany == null ? (int?)null : currentCompany.Id;
			}
		}

		[JsonProperty(PropertyName = "note")]
		public string Note { get; set; }
		
		[JsonProperty(PropertyName = "phoneNumber")]
		public string PhoneNumber { get; set; }
		
		[JsonProperty(PropertyName = "IMEI")]
		public string IMEINumber { get; set; }
		
		public string ModifiedBy { get; set; }
		public DateTime ModifiedDateTimeLocal { get; set; }

		public byte HardwareVersion { get; set; }
		public byte SoftwareVersionMajor { get; set; }
		public byte SoftwareVersionMinor { get; set; }
		/// <summary>
		/// HardwareVersion 3 gives 3.0, and Fw from major 2 and minor 7 gives 2.7.
		/// </summary>
		public Version Hw => new Version(HardwareVersion, 0);
		public Version Fw => new Version(SoftwareVersionMajor, SoftwareVersionMinor);
	}
}
