/*
 * Returns a new ADSystemInfo COM object on each call, used to read the local computer's domain
 * details.
 */
namespace ElreVan.Policy.Utilities
{
    public class ADSystemInfo
    {
        public static IADsADSystemInfo GetInstance()
        {
            return new ADSystemInfoClass();
        }
    }
}
