// Stand-in for clsConfig of the maker's ZENMETOR.Util library (not in this repository):
// which POPs edition this station runs.
namespace ZENMETOR.Util
{
    public static class clsConfig
    {
        public enum AppType { PopsRestaurant, PopsRetailUSA }

        public static AppType appType = AppType.PopsRestaurant;
    }
}
