namespace riskdetails
{
    /// <summary>
    /// Risk and payment helpers of the back office.
    /// </summary>
    public class riskinfo
    {
        /// <summary>
        /// Fills a narration legend: each token (a Ldcommon.Constants name) in the legend is
        /// replaced by the payment's value for it.
        /// </summary>
        public string PaymentnarrationLegend(string tcLegend, string tcPaymentdatetime, string tcAccountno, string tcExecuting, string tcInternalreferencenumber, string tcPanno, string tcNarration)
        {
            return (tcLegend ?? string.Empty)
                .Replace(Ldcommon.Constants.PAYMENTDATETIME, tcPaymentdatetime)
                .Replace(Ldcommon.Constants.ACCOUNTNO, tcAccountno)
                .Replace(Ldcommon.Constants.EXECUTING, tcExecuting)
                .Replace(Ldcommon.Constants.INTERNALREFERENCENUMBER, tcInternalreferencenumber)
                .Replace(Ldcommon.Constants.PANNOOFBUYER, tcPanno)
                .Replace(Ldcommon.Constants.PANNO, tcPanno)
                .Replace(Ldcommon.Constants.NARRATION, tcNarration);
        }
    }
}
