/*
 * Gives each derived type one lazily built instance. Lazy creates it once, thread-safely, through
 * the type's non-public constructor the first time Instance is read.
 */
using System;

namespace MileDex.Lib
{
    public abstract class GHelper<T> where T : class
    {
        private static readonly Lazy<T> LazyInstance = new Lazy<T>(() => CreateInstanceOfT());
        public static T Instance { get { return LazyInstance.Value; } }
        private static T CreateInstanceOfT()
        {
            return Activator.CreateInstance(typeof(T), true) as T;
        }
        protected GHelper()
        {
        }
    }
}
