/*
 * Two classes of compile-time constants naming a vendor, its license server and service, and the
 * server's UDP and TCP ports; the second class hides every constant of the first with a value of
 * its own.
 */
using System;

namespace VendorDefines
{
	public class VendorDefinesDefaults
	{
		#region Members

		public const string VendorShortname = "DALRIVO";
		public const string VendorName = "DALRIVO A/S";
		public const string LicenseServerName = "DALRIVO License Server";
		public const string LicenseServiceName = "DALRIVOLicenseService";
		public const Int16 LicenseServerUDPPort = 4451;
		public const Int16 LicenseServerTCPPort = 4460;

		#endregion Members

		#region Methods

		#endregion Methods

		#region Local Helper Classes & Delegates

		#endregion Local Helper Classes & Delegates
	}

	public class VendorDefinesStrings : VendorDefinesDefaults
	{
		#region Members

		/// <summary>
		/// Constants are bound by the type named where they are used, so
		/// VendorDefinesStrings.VendorName yields this value while VendorDefinesDefaults.VendorName
		/// still yields the base one; nothing is overridden.
		/// </summary>
		public new const string VendorShortname = "CIMCOPP";
		public new const string VendorName = "CIMCOPP";
		public new const string LicenseServerName = "CIMCOPP License Server";
		public new const string LicenseServiceName = "CIMCOPPLicenseService";
		public new const Int16 LicenseServerUDPPort = 5451;
		public new const Int16 LicenseServerTCPPort = 5451;

		#endregion Members

		#region Methods

		#endregion Methods

		#region Local Helper Classes & Delegates

		#endregion Local Helper Classes & Delegates
	}
}
