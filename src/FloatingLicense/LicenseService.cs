/*
 * Maps LicenseKeyGenerator.HasLicense to a Valid or Invalid status through one lazily created
 * service, whose constructor first calls LicenseKeyGenerator.EnsureInitialized.
 */
using Licensing;
namespace FloatingLicense
{
	internal class LicenseState
	{
		internal enum Status
		{
			Valid,
			Invalid
		}
	}

	internal class LicenseService
	{
		private static LicenseService instance;

		private LicenseService()
		{
			LicenseKeyGenerator.EnsureInitialized();
		}

		internal static LicenseService GetInstance()
		{
			if (instance == null)
			{
				instance = new LicenseService();
			}
			return instance;
		}

		internal LicenseState.Status GetStatus()
		{
			// HasLicense is read on every call, so nothing is cached here.
			return LicenseKeyGenerator.HasLicense ? LicenseState.Status.Valid : LicenseState.Status.Invalid;
		}
	}
}
