using System.ComponentModel;
using System.Resources;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Licensing
{
	partial class LicenseKeyProvider : LicenseProvider {
	}
}
