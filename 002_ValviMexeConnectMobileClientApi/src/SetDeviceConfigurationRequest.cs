/*
 * Credited POST request sending a list of Control values for one device, along with a UTC change
 * timestamp and an optional flag.
 */
using System;
using System.Collections.Generic;

namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/setDeviceConfiguration", InternalHttpMethod.Post)]
	public class SetDeviceConfigurationRequest : UserCreditedRequest, IDeviceRequest
	{
		[Body("configs", false)]
		public List<Control> configs { get; set; }

		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		[Body("changeDateTimeUtc", false)]
		public string changedDateTime { get; set; }

		[Body("changeConfigFlag", false)]
		public bool? changeConfigFlag { get; set; }

		/// <summary>
		/// Leaves configs, the timestamp and the flag null.
		/// </summary>
		public SetDeviceConfigurationRequest()
		{

		}
		public SetDeviceConfigurationRequest(int productId, string serialNumber)
		{
			ProductId = productId;
			SerialNumber = serialNumber;
			// Stamped at construction rather than at send time, with six fractional digits and a
			// literal Z.
			changedDateTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ");
			configs = new List<Control>();
		}

		public SetDeviceConfigurationRequest(int productId, string serialNumber, bool clearChangedConfigFlag)
			: this(productId, serialNumber)
		{
			// Passing false leaves changeConfigFlag null rather than false; only true sets it to
			// false.
			if (clearChangedConfigFlag)
			{
				changeConfigFlag = false;
			}
		}
	}
}
