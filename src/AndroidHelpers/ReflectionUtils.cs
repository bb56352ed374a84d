/*
 * Calls methods by name through reflection, turning any failure into null or a caller-given
 * default instead of an exception.
 */
using System;
using System.Reflection;


namespace RalreNor.AndroidHelpers
{
    public class ReflectionUtils
    {

        /**
         * Invokes a function using reflection. Returns null on failure of any kind.
         */
        public static object TryInvoke(object target, string methodName, params object[] args)
        {
            // Argument types come from each argument's runtime type, so a null argument or null
            // array makes this throw and the call returns null.
            Type[] argsTypes;
            try
            {
                argsTypes = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                    argsTypes[i] = args[i].GetType();
            }
            catch { return null; }

            return TryInvoke(target, methodName, argsTypes, args);
        }

        public static object TryInvoke(object target, string methodName, Type[] argTypes, params object[] args)
        {
            try
            {
                // A missing method makes Invoke throw on null, which is caught; a void method or
                // one returning null also gives null.
                return target.GetType().GetMethod(methodName, argTypes).Invoke(target, args);
            }
            catch { }
            return null;
        }

        public static T CallWithDefault<T>(object target, string methodName, T defaultValue)
        {
            try
            {
                // Looks up by name only, so an overloaded name, a method needing arguments or a
                // result not castable to T all fall back to defaultValue.
                return (T)target.GetType().GetMethod(methodName).Invoke(target, null);
            }
            catch { }
            return defaultValue;
        }
    }
}
