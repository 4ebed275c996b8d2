/*
 * Maps integer ids to fixed message strings, several ids sharing one string and any unlisted id
 * giving an empty string, and returns an assembly's file location.
 */
using System.Reflection;

namespace d
{
    internal static class StringHelper
    {
        public static string ew(int id)
        {
            switch (id)
            {
                case 13868: return "no modular inverse";
                case 13912: case 13924: case 13936: return "\\License";
                case 13918: case 13930: case 13942: return "Key";
                case 13948: return "This is a trial version of EvleMex.";
                case 14080: return "Your EvleMex license has expired.";
                default: return "";
            }
        }

        public static string ey(Assembly assembly)
        {
            return assembly.Location;
        }
    }
}
