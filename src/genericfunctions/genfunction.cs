using System;

namespace genericfunctions
{
    /// <summary>
    /// Date helpers of the back office.
    /// </summary>
    public class genfunction
    {
        /// <summary>
        /// The date a pledge request is executed on, as yyyy-MM-dd: the day it is entered.
        /// </summary>
        public string getPledgeExecutiondt(Ldcommon.ldclasslibrary loLdcommon)
        {
            return DateTime.Today.ToString("yyyy-MM-dd");
        }
    }
}
