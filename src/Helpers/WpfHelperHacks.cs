using System.Reflection;
using System.Windows;

namespace WindowTop.Helpers
{
    public static class WpfHelperHacks
    {
        /// <summary>
        /// Private static field behind SystemParameters.MenuDropAlignment; null if it is missing.
        /// </summary>
        static readonly FieldInfo menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Makes popups and menus open left-aligned with their target, also where the system is
        /// set to right-aligned menu drops. Reading the property first fills its cache, so the
        /// value written stays until the system parameters change again.
        /// </summary>
        public static void SetAlignment()
        {
            if (SystemParameters.MenuDropAlignment && menuDropAlignmentField != null)
                menuDropAlignmentField.SetValue(null, false);
        }
    }
}
