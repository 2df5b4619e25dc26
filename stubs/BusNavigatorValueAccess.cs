// Stands in for the host's value access library, which is not available here: reads and writes
// the variables of the named platform through the platform's value access service.
using System;
using torneTec.CmnDSValueAccess;

namespace torneTec.BusNavigator.BusNavigatorValueAccess
{
    public class BusNavigatorValueAccess
    {
        private readonly DSCValueAccess valueAccess;

        public BusNavigatorValueAccess(DSCValueAccess valueAccess)
        {
            this.valueAccess = valueAccess;
        }

        public string PlatformName { get; set; }

        /// <summary>
        /// False when the platform has no such variable.
        /// </summary>
        public bool ReadValue(ref Object value, string variablePath)
        {
            return valueAccess.ReadVariable(PlatformName, variablePath, out value);
        }

        public bool WriteValue(Object value, string variablePath)
        {
            return valueAccess.WriteVariable(PlatformName, variablePath, value);
        }
    }
}
