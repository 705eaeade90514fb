/*
 * Lazily creates one shared T through its parameterless constructor on the first Instance read,
 * then returns that same object on later reads.
 */
namespace ElviRio
{
    public class Singleton<T>
        where T : class, new()
    {
        private static T _instance = null;
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }
    }
}
