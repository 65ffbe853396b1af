// Stand-in for the licence web service of the maker's ZENMETOR.Util library (not in this repository).
// The real service gives the upgrade-subscription expiry of a POPs serial; this stand-in cannot reach it
// and always refuses: no licence is found for any serial.
using System;

namespace ZENMETOR.Util
{
    public static class clsLicense
    {
        public static DateTime? GetUpgradeExpiry(string serial)
        {
            return null;
        }
    }
}
