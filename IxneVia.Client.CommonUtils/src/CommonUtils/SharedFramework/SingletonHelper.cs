using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Lazily creates one T per closed generic type, using T's non-public parameterless
    /// constructor.
    /// </summary>
    public static class Singleton<T> where T : class
    {
        /// <summary>
        /// Volatile so a thread reading outside the lock sees a fully assigned instance.
        /// </summary>
        private static volatile T _instance;

        // A lock object for the singleton factory
        private static object _lock;

        static Singleton()
        {
            _lock = new object();
        }

        // The Singleton/Factory
        public static T Instance
        {
            get
            {
                // Double check before acquiring the lock to reduce overhead in the high
                // contention scenarios.
                if (_instance == null)
                {
                    // Lock before checking the second time, otherwise multiple thread, could
                    // pass the null test and create multiple instances.
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            // Attempt to get a private or protected constructor
                            ConstructorInfo constructorInfo = null;
                            try
                            {
                                // With only NonPublic, a public parameterless constructor is not
                                // found, so a type that only has one fails here.
                                constructorInfo = typeof(T).GetConstructor(
                                     BindingFlags.Instance | BindingFlags.NonPublic,
                                     null, new Type[]{}, null);
                            }
                            catch (Exception ex)
                            {
                                throw new SingletonException(ex);
                            }

                            // Make sure we've got a private or protected constructor.
                            if (constructorInfo == null || constructorInfo.IsAssembly)
                            {
                                throw new SingletonException
                                    (string.Format("A private or protected constructor is missing for '{0}'.", typeof(T).Name));
                            }

                            // Invoke the constructor and cache the instance for future reference.
                            _instance = (T)(constructorInfo.Invoke(null));
                        }
                    }
                }
                return _instance;
            }
        }
    }

    [Serializable]
    public class SingletonException : Exception
    {
        public SingletonException() { }

        public SingletonException(string message) : base(message) { }

        public SingletonException(Exception innerException) : base(null, innerException) { }

        public SingletonException(string message, Exception innerException) : base(message, innerException) { }

        protected SingletonException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
