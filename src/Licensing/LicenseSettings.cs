/*
 * Declares LicenseSettings as an internal class with no members of its own.
 */
namespace e
{
    internal class LicenseSettings
    {
    }
}
