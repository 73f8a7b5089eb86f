/*
 * Holds one shared en-US culture for formatting and parsing that must not depend on the machine's
 * settings.
 */
using System.Globalization;

namespace Livewire318.Base
{
    public static class GlobalProperties
    {
        public static CultureInfo DefaultCulture = new CultureInfo("en-US");
    }
}
