/*
 * Declares a class that has only an empty constructor.
 */
namespace WaCloudWhitelist
{
    public class MUtility
    {
        public MUtility()
        {
        }
    }
}
