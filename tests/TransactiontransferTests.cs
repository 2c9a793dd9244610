using System;
using System.Data;
using System.Linq;
using Xunit;

namespace sebimtftransfer.Tests
{
    [Collection("Oracle")]
    public class TransactiontransferTests
    {
        [Fact]
        public void Sebimtfnormalstocks_returns_the_firms_transferable_stocks()
        {
            StandIn.Exec(
                "DELETE FROM vsebimgu", "DELETE FROM cust_rel",
                "INSERT INTO cust_rel (sendorg_id, cust_code) VALUES ('0001', 'C001')",
                "INSERT INTO cust_rel (sendorg_id, cust_code) VALUES ('0001', 'C002')",
                // transferable: eligible, unchecked, shares to transfer, valued before the date
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product) VALUES ('2', 1, 'INE001A01036', 'C001', '2026/12/10', '1', '0', '0', '0', '0', 100, 'S', '0', '1', '0', '0001', '0', '1')",
                // no shares to transfer
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product) VALUES ('2', 2, 'INE001A01036', 'C002', '2026/12/10', '1', '0', '0', '0', '0', 0, 'S', '0', '1', '0', '0001', '0', '1')",
                // valued after the date
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product) VALUES ('2', 3, 'INE002A01018', 'C001', '2026/12/20', '1', '0', '0', '0', '0', 50, 'S', '4', '1', '0', '0001', '0', '1')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = new Transactiontransfer().Sebimtfnormalstocks(loLdcommon, 1, "S", 1, new DateTime(2026, 12, 14), 1, 0, 0);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // both halves of the UNION ALL read vsebimgu, so the one transferable row comes twice
            Assert.Equal(2, ldResult.Rows.Count);
            Assert.All(ldResult.Rows.Cast<DataRow>(), r => Assert.Equal("C001", r["CUST_CODE"]));
            Assert.Equal(100m, ldResult.Rows[0]["TRANSFER_SHARES"]);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
