/*
 * Names three license levels, Checked, Registered and Full, which take the values 0, 1 and 2 in
 * that order.
 */
namespace l
{
    internal enum LicenseLevel { Checked, Registered, Full }
}
