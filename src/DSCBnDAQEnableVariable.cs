/*
 * Keeps the latest value reported for one variable path as an unsigned 64-bit number.
 * OnValueChanged stores the value and u64Value reads it, and both hold the same lock, so a reader
 * never sees a half-written value.
 */
using torneTec.BusNavigator.Internal;
using System;
using torneTec.BusNavigator.Diagnostics;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    /// <remarks>
    /// <para><i>Internal use only.</i></para>
    /// to specific value access is used as lowest level, because change notification should work in online and offline mode (MAPort etc)
    /// </remarks>
    public class DSCBnDAQEnableVariable: IBnValueChangedReceiver
    {
        /// <summary>
        /// Stays 0 until the first change notification arrives.
        /// </summary>
        private UInt64 valueU64;
        private Object myLock;

        private String enableVarPath;
        public String EnableVarPath
        {
            get
            {
                return enableVarPath;
            }
        }


        public DSCBnDAQEnableVariable(String enableVarPath)
        {
            this.enableVarPath = enableVarPath;
            valueU64 = 0;
            myLock = new Object();
        }

        /// <summary>
        /// The lock keeps a 64-bit read whole on platforms that cannot read 64 bits in one step.
        /// </summary>
        public UInt64 u64Value
        {
            get
            {
                UInt64 ret;
                try
                {
                    System.Threading.Monitor.Enter(myLock);
                    ret = this.valueU64;
                }
                finally
                {
                    System.Threading.Monitor.Exit(myLock);
                }
                return ret;
            }
        }

        

        public void OnValueChanged(Object value, String variablePath)
        {
            try
            {
                System.Threading.Monitor.Enter(myLock);
                // Convert.ToUInt64 gives 0 for null and throws for negative or non-numeric values.
                // In that case the exception reaches the notifier and the stored value stays as it
                // was.
                this.valueU64 = Convert.ToUInt64(value);
            }
            finally
            {
                System.Threading.Monitor.Exit(myLock);
            }

        }
        
    }


}
