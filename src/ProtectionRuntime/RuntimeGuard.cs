/*
 * Both constructors of RuntimeGuard call MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.XKjr022qV3, and
 * static members expose a shared instance field.
 */
namespace ProtectionRuntime
{
    internal class RuntimeGuard
    {
        private static bool flag;

        private static object instance;

        /// <summary>
        /// Calling this empty method still triggers the static constructor on first use of the
        /// type.
        /// </summary>
        internal static void Touch()
        {
        }
        public RuntimeGuard()
        {
            MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.XKjr022qV3();
        }
        static RuntimeGuard()
        {
            MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.XKjr022qV3();
        }
        internal static bool IsInstanceMissing()
        {
            return instance == null;
        }
        /// <summary>
        /// The cast yields null while instance is null, and throws InvalidCastException if it holds
        /// another type.
        /// </summary>
        internal static RuntimeGuard GetInstance()
        {
            return (RuntimeGuard)instance;
        }
    }
}
