using System;

namespace SelmeTia.Droid.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs an action on an object and hands the object back, so that it can be set up inside an expression.
        /// </summary>
        public static T With<T>(this T obj, Action<T> action)
        {
            // A null action is skipped, and the same object is returned either way.
            action?.Invoke(obj);
            return obj;
        }
    }
}
