/*
 * Posts buy-side allocations for one product from an XML file into Oracle tables, using the
 * connection held by the loLdcommon object. The file's account codes, job numbers and tax-lot
 * sequences first close the matching rows in tsebimtfmsorder_execution and recompute their
 * remaining quantity. A three-part union query then gathers rejection requests and still-open
 * executions for the requested venue settings. Those rows either amend existing tebi_order rows or
 * insert new ones, both inside one transaction. The method returns the queried table, or null with
 * gcErrormessage set, and it disposes the connection and data adapter on loLdcommon before every
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Runs the transfer in a fixed order: input checks, closing of the file's executions, the
        /// allocation query, then the order amendments and inserts. The venue arguments feed the
        /// query filters. A tnIgnoremargincheck of 0 keeps only rejection-request rows whose margin
        /// flag is 0 or null. On success it returns the DataTable that drove the writes, even when
        /// that table is empty and nothing was written; on failure it returns null. Callers must
        /// pass in an open connection and must not reuse it afterwards, because the finally block
        /// disposes it.
        /// </summary>
        public DataTable UpdateDirectSebimtfbuytransfer(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode,
            string tcProducttype, DateTime tdTransactiondate, DateTime tdVardate, string tcExchangecode,
            string tcBooktypecode, int tnSettlement,
            string tcSqExchangecode, string tcSqbooktypcode, int tnSqsettlement, string tcSebimtfxmlfile,
            int tnIgnoremargincheck, int tnSebimtfinboth,string tcT1Booktypecode,int tnT1Settlement,string tcT1Sqbooktypcode,int tnT1Sqsettlement)
        {
            #region Variable Declarations
            // The command is created from the connection before the state check. It carries the
            // two updates that run without a transaction, and it is replaced by a
            // transaction-bound command once the query finds rows.
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            DataTable loSapExecution;
            var lcSqlStatement = string.Empty;
            // Stays null unless the query returns rows; the catch block relies on that to decide
            // whether there is anything to roll back.
            OracleTransaction trans = null;

            #endregion
            try
            {
                #region Checks
                // A closed connection is reported but left as it is. The finally block still
                // disposes it, as it does after each of the early returns below.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "The database connection is not open.";
                    return null;
                }
                // On a 64-bit operating system a 32-bit process is rejected. On a 32-bit system
                // the check is skipped and any process continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This process must run as a 64-bit process.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Zero is the only product code rejected here. Negative codes pass and are later
                // written straight into the SQL text.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = "A product code is required.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                // Only "F" after trimming is accepted, so " F " passes while "f" fails. A null
                // product type throws on Trim, which ends in the catch block with a null result.
                if (tcProducttype.Trim() != "F")
                {
                    loLdcommon.gcErrormessage = "The product type is not valid.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                // File.Exists also returns false for a null or empty path and for a path the
                // process cannot read, so each of those cases gets this message rather than an
                // exception.
                if (!File.Exists(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = "The file " + tcSebimtfxmlfile +
                                                " does not exist.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
                #endregion

                #region SEBIM TFMS/T+0 DW allocation execution
                var loSebimtfexecution = new DataTable();

                // DataTable.ReadXml cannot infer a schema, so the file must carry an inline schema
                // with the SEBIMACCOUNTCODE, JOBNUMBER and TAXLOTSEQ columns. Otherwise the read
                // or the column lookups below throw, and the method returns null.
                loSebimtfexecution.ReadXml(tcSebimtfxmlfile);
                // Making SEBIMACCOUNTCODE the key adds a uniqueness rule. Setting it throws if two
                // rows share an account code or a code is null, so such a file fails here before
                // any database change.
                loSebimtfexecution.PrimaryKey = new[] {loSebimtfexecution.Columns["SEBIMACCOUNTCODE"]};
                // The three lists stay parallel: index i of each list comes from the same XML row.
                // The array-bound statements below depend on that alignment.
                var scheme = new List<string>();
                var taxlotheader = new List<double>();
                var taxlotseq = new List<int>();
                for (var lnCounter = 0; lnCounter <= loSebimtfexecution.Rows.Count - 1; lnCounter++)
                {
                    // Keeps one entry per account code, taken from the first row that carries it,
                    // so job number and tax-lot sequence always come from that same row.
                    if (scheme.IndexOf(Convert.ToString(loSebimtfexecution.Rows[lnCounter]["SEBIMACCOUNTCODE"])) < 0)
                    {
                        scheme.Add(Convert.ToString(loSebimtfexecution.Rows[lnCounter]["SEBIMACCOUNTCODE"]));
                        // The job number is stored as a double so that it matches the
                        // OracleDbType.Double parameter declared below.
                        taxlotheader.Add(Convert.ToDouble(loSebimtfexecution.Rows[lnCounter]["JOBNUMBER"]));
                        // Convert.ToInt32 limits TAXLOTSEQ to the 32-bit integer range. A larger
                        // value throws OverflowException and ends the method with a null result.
                        taxlotseq.Add(Convert.ToInt32(loSebimtfexecution.Rows[lnCounter]["TAXLOTSEQ"]));
                    }
                }

                // When the file holds no rows, both updates are skipped and the method goes
                // straight to the allocation query.
                if (scheme.Count!=0)
                {
                    var pcScheme = new OracleParameter("pcScheme", OracleDbType.Char, 10, ParameterDirection.Input);
                    var pnTaxlotheader = new OracleParameter("pnTaxlotheader", OracleDbType.Double);
                    // FORALL runs over indexes 1..COUNT of the bound arrays. Each entry closes
                    // the execution for one scheme and job number pair, marking it with status 9
                    // and partclosed 1.
                    lcSqlStatement = @" BEGIN
                                           FORALL ln IN 1..:pc_scheme.COUNT
                                                   UPDATE tomas.tsebimtfmsorder_execution 
                                                       SET status=9,partclosed=1
                                                       WHERE sebimaccountcode=:pc_scheme(ln)
                                                    and taxlotheader =:pn_taxlotheader(ln);
                                          END;";
                    loCommand.CommandText = (lcSqlStatement);
                    loCommand.CommandType = CommandType.Text;
                    loCommand.BindByName = true;
                    // Both arrays have the same length because each distinct account added exactly
                    // one job number beside it, and array binding needs every parameter to hold
                    // ArrayBindCount values.
                    loCommand.ArrayBindCount = Convert.ToInt32(scheme.Count());
                    pcScheme.Value = scheme.ToArray();
                    pnTaxlotheader.Value = taxlotheader.ToArray();
                    loCommand.Parameters?.Clear();
                    loCommand.Parameters.Add(pcScheme);
                    loCommand.Parameters.Add(pnTaxlotheader);
                    // Runs the PL/SQL block once with the whole arrays. No transaction is attached
                    // yet, so this change and the next one lie outside the rollback in the catch
                    // block and stay in place if a later step fails.
                    var lnCount = loCommand.ExecuteNonQuery();

                    // Remaining quantity is recomputed as order minus executed minus rejected. For
                    // example, an order of 500 with 300 executed and 50 rejected gives 150.
                    loCommand.CommandText =
                        @"UPDATE tomas.tsebimtfmsorder_execution f
                           SET remorderqty=f.orderqty-f.executedqty-f.rejectedqty
                             WHERE f.taxlotseq = :pn_taxlotseq";
                    // Clearing removes the scheme and job-number arrays before the single tax-lot
                    // array is attached, so that only parameters sized to the new count remain.
                    loCommand.Parameters?.Clear();
                    // ArrayBindCount is set to the number of tax lots, so the update runs once for
                    // each tax lot sequence read from the file.
                    loCommand.ArrayBindCount = taxlotseq.Count;
                    loCommand.Parameters.Add(new OracleParameter("pn_taxlotseq", OracleDbType.Int32) { Value = taxlotseq.ToArray() });
                    loCommand.CommandType = CommandType.Text;
                    loCommand.ExecuteNonQuery();
                    pcScheme?.Dispose();
                    pcScheme = null;
                    pnTaxlotheader?.Dispose();
                    pnTaxlotheader = null;
                }
                // The file-derived lists are emptied and released here. Later steps see the file's
                // effect only through the rows these updates changed.
                scheme.Clear();
                taxlotheader.Clear();
                taxlotseq.Clear();
                scheme = null;
                taxlotheader = null;
                taxlotseq = null;
                // Filled by the adapter below; this is the table the method returns.
                loSapExecution = new DataTable();
                // The alloc subquery picks open executions for the firm: status 1, remaining
                // quantity above 0, an execution date on or before the transaction date, product
                // type F and the requested product. Executed quantity is rebuilt as order quantity
                // minus summed violate quantity plus rejected quantity. Each group keeps its
                // smallest taxlotseq, and the outer query matches child rows against that value.
                lcSqlStatement = "with alloc as (SELECT d.jobnumber,d.remorderqty,d.partclosed,";
                lcSqlStatement += "d.orderqty-NVL(sum(violateqty),0) + d.rejectedqty executedqty,";
                lcSqlStatement += "d.rejectedqty,d.orderqty,min(d.taxlotseq)taxlotseq,";
                lcSqlStatement +=
                    "d.productcode,d.status,d.executiondate,d.sebimaccountcode,d.exchangecode,d.booktypecode,";
                lcSqlStatement += " d.settlement,d.portfolio,d.customercode,d.clusteraccount,d.brokercode,";
                // Scalar subqueries supply the branch code from tsebimtfmsscheme and, further on,
                // the account type mapped through tdwconversionmap. A missing match yields null
                // rather than dropping the row.
                lcSqlStatement += "(select s.mtfbranchcode from tomas.tsebimtfmsscheme s where s.firmnumber = :pc_firmnumber";
                lcSqlStatement +=
                    " and s.sebimsubaccountcode = d.sebimaccountcode and s.productcode = d.productcode)mtfbranchcode,";
                lcSqlStatement += "d.sqexchangecode,d.sqbooktypecode,d.sqsettlement,d.remorderqty allocremorderqty,";
                lcSqlStatement +=
                    "d.amcbooktype,d.sqamcbooktype,d.clearingbroker,d.defaultexchcode,d.defaultbooktype,d.defaultsettlement,d.ordersource,";
                lcSqlStatement +=
                    "(select m.value_dw from tomas.tdwconversionmap m where m.conversiontype  ='SEBI_MTF_FROMACCTTYP'";
                lcSqlStatement += " and m.firmnumber = :pc_firmnumber and m.isactive = 1";
                lcSqlStatement += " and m.value_db_1 = d.fromaccttyp ) fromaccttyp,d.t1booktypecode,d.t1settlement,d.t1sqbooktypecode,d.t1sqsettlement,";
                lcSqlStatement += "d.t1portfolio from tomas.tsebimtfmsorder_execution  d ";
                // Only the firm number, dates and code strings are bound. The settlement numbers
                // and product code are written into the text as digits, so each distinct value
                // produces a different statement text.
                lcSqlStatement += " where d.executiondate <= :pd_transactiondate";
                lcSqlStatement += " and d.firmnumber = :pc_firmnumber and d.remorderqty > 0";
                // A row matches any of three venue combinations. The first is the main exchange,
                // book type and settlement together with the square-off trio. The second is the
                // square-off exchange with the T1 square-off book type and settlement. The third
                // is the main exchange with the T1 book type and settlement. Both values of
                // tnSebimtfinboth build the same conditions and differ only in spacing.
                if (tnSebimtfinboth == 1)
                {
                    lcSqlStatement += " and d.status = 1 and ((d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnSettlement.ToString() + " and d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_sqbooktypecode and d.sqsettlement=" + tnSqsettlement.ToString() + ")";
                    lcSqlStatement += "  or(d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_t1sqbooktypecode and d.sqsettlement=" + tnT1Sqsettlement.ToString() + ")";
                    lcSqlStatement += "  or(d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_t1booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnT1Settlement.ToString() + "))";
                }
                else
                {
                    lcSqlStatement += " and d.status = 1 and ((d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnSettlement.ToString() + " and d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_sqbooktypecode and d.sqsettlement=" + tnSqsettlement.ToString() + ") ";
                    lcSqlStatement += "  or(d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_t1sqbooktypecode and d.sqsettlement=" + tnT1Sqsettlement.ToString() + ") ";
                    lcSqlStatement += "  or(d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_t1booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnT1Settlement.ToString() + "))";
                }
                lcSqlStatement += " and d.product_type = 'F'";
                lcSqlStatement += " and d.productcode = " + tnProductcode.ToString();
                // The group by lists every non-aggregated column of the select, so the sum of
                // violateqty and the minimum taxlotseq are taken per execution group.
                lcSqlStatement += " group by d.jobnumber,d.remorderqty,d.rejectedqty,d.orderqty,";
                lcSqlStatement +=
                    "d.productcode,d.status,d.executiondate,d.sebimaccountcode,d.exchangecode,d.booktypecode,";
                lcSqlStatement += "d.settlement,d.portfolio,d.customercode,d.clusteraccount,d.brokercode,";
                lcSqlStatement +=
                    "d.sqexchangecode,d.sqbooktypecode,d.sqsettlement,d.partclosed,d.amcbooktype,d.sqamcbooktype,";
                lcSqlStatement +=
                    "d.clearingbroker,d.defaultexchcode,d.defaultbooktype,d.defaultsettlement,d.ordersource,d.fromaccttyp,";
                lcSqlStatement += "d.t1booktypecode,d.t1settlement,d.t1sqbooktypecode,d.t1sqsettlement,d.t1portfolio";
                // allocpart finds executions with partclosed 1 and status 9, including those just
                // closed from the file. It uses the same venue and product filters as alloc but
                // has no date or remaining-quantity limit.
                lcSqlStatement += "), allocpart as (select d.taxlotseq from tomas.tsebimtfmsorder_execution d";
                lcSqlStatement += " where d.partclosed = 1 and d.firmnumber = :pc_firmnumber";
                if (tnSebimtfinboth == 1)
                {
                    lcSqlStatement += " and d.status = 9 and ((d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnSettlement.ToString() + " and d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_sqbooktypecode and d.sqsettlement=" + tnSqsettlement.ToString() + ")";
                    lcSqlStatement += "  or(d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_t1sqbooktypecode and d.sqsettlement=" + tnT1Sqsettlement.ToString() + ")";
                    lcSqlStatement += "  or(d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_t1booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnT1Settlement.ToString() + "))";
                }
                else
                {
                    lcSqlStatement += " and d.status = 9 and ((d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnSettlement.ToString() + " and d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_sqbooktypecode and d.sqsettlement=" + tnSqsettlement.ToString() + ") ";
                    lcSqlStatement += "  or(d.sqexchangecode = :pc_sqexchangecode";
                    lcSqlStatement += " and d.sqbooktypecode = :pc_t1sqbooktypecode and d.sqsettlement=" + tnT1Sqsettlement.ToString() + ") ";
                    lcSqlStatement += "  or(d.exchangecode = :pc_exchangecode and d.booktypecode = :pc_t1booktypecode";
                    lcSqlStatement += " and d.settlement=" + tnT1Settlement.ToString() + "))";
                }
                lcSqlStatement += " and d.product_type = 'F'";
                lcSqlStatement += " and d.productcode = " + tnProductcode.ToString();
                // The first union branch returns rejection requests whose parent is an open
                // execution in alloc. BOQTY and TAXLOTQTY are both the absolute execution
                // quantity, so these rows always take the equal-quantity path in the loop below
                // and only amend existing orders.
                lcSqlStatement += ") select A.TAXLOTNUMBER,abs(EXECUTIONQTY) BOQTY,abs(EXECUTIONQTY) TAXLOTQTY,";
                lcSqlStatement += "NULL EXECUTIONPRICE,";
                // lpad pads the reference to 16 digits with leading zeros, so 12345 becomes
                // 0000000000012345. Oracle's lpad also cuts longer values down to 16 characters.
                // The padded text is later read back with Convert.ToInt64.
                lcSqlStatement += "lpad(REFERENCENO,16,'0') REFERENCENO,A.TAXLOTNUMBER JOBNUMBER,REFERENCENO REFERENCENOINT,A.TAXLOTNUMBER  ALLOCATIONREFERENCENO,0 ADJQTY,";
                lcSqlStatement += "A.PRODUCTCODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCECODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCE,";
                // These rows report the T1 book type and settlement as the back-office venue and
                // the T1 portfolio as PORTFOLIO. The third branch reports the main book type,
                // settlement and portfolio instead.
                lcSqlStatement += "A.EXCHANGECODE BOEXCHANGECODE,A.T1BOOKTYPECODE BOBOOKTYPECODE,A.T1SETTLEMENT BOSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CMBROKER,";
                lcSqlStatement += "A.TAXLOTNUMBER CLTAXLOTNUMBER,'F' DOCUMENTTYPE,A.TAXLOTNUMBER EVENTREFERENCE,";
                lcSqlStatement += "0  OPENQUANTITY,";
                lcSqlStatement += "0 TRADECOMMISSION,";
                lcSqlStatement += "SEBIMACCOUNTCODE SCHEME,0 TRADESOURCECM,";
                // The trustee comes from one current default scheme row for segment F, chosen by
                // rownum = 1. With no such row the value is null.
                lcSqlStatement += "(select trustcode from tomas.tsys_cp_scheme where firmnumber = A.firmnumber and ";
                lcSqlStatement += "schemecode = A.sebimaccountcode and segmentcode = 'F' and default_cp = 1 and ";
                lcSqlStatement += "iscurrent = 1 and rownum = 1) TRUSTEE,0 CALCULATEDCOMMISSION,";
                // A customer code of '-' makes the cluster account the holder, with holder type C.
                // Any other code is itself the holder, with type I.
                lcSqlStatement += "A.t1PORTFOLIO PORTFOLIO,decode(A.customercode,'-',A.clusteraccount,A.customercode) HOLDER,";
                lcSqlStatement += " decode(A.customercode,'-','C','I') HOLDERTYPE,0 NEWGVTCODE,";
                lcSqlStatement += " EXECUTIONQTY CONSIDERATION,";
                // The due date is the effective date from txvmaturitycharges for the same product,
                // instrument, exchange, book type and settlement. When none is found, it falls
                // back to one day after the execution date. A null settlement is replaced by
                // ss_settlement, and that value must match both settlement and sqsettlement.
                lcSqlStatement += "NVL((select effectivedt from tomas.txvmaturitycharges where firmnumber = A.FIRMNUMBER";
                lcSqlStatement += " and productcode = A.productcode and instrumentcode = A.instrumentcode and";
                lcSqlStatement += " A.exchangecode = exchangecode and booktypecode = A.booktypecode";
                lcSqlStatement += " and NVL(A.settlement,ss_settlement) = settlement ";
                lcSqlStatement += "and NVL(A.settlement,ss_settlement) = sqsettlement),A.executiondate+1) BODUEDATE,";
                lcSqlStatement += "NVL(A.VAREXECUTIONPRICE,0) VENAVVALUE,NVL(A.VARDATE,A.EXECUTIONDATE) VENAVDATE,";
                lcSqlStatement += "0 SUAUTODOWNLOADFLAG,A.DEFAULTEXCHCODE DEFAULTEXCHCODE,A.DEFAULTBOOKTYPE DEFAULTBOOKTYPE,A.DEFAULTSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CLEARINGBROKER,A.AMCBOOKTYPE AMCBOOKTYPE,A.AMCBOOKTYPE AMCPORTFOLIO,0 CMADJAMT,";
                lcSqlStatement += "0  EXECUTIONAMT,";
                // The placement date keeps only the day of placefile_logdatetime. The placement
                // time is its clock part formatted as HH24:MI:SS.
                lcSqlStatement += "trunc(placefile_logdatetime) PLACEMENTDATE,A.CLUSTERACCOUNT CLUSTERACCOUNT,";
                lcSqlStatement += "to_char(placefile_logdatetime,'HH24:MI:SS') PLACEMENTTIME,NULL BOXMLREFNO,";
                lcSqlStatement += "A.MTFBRANCHCODE FOLIOID,NULL EVENTRATEOPT,0 COVERAMTAMORTIZATION,A.SQEXCHANGECODE,";
                lcSqlStatement += "A.SQBOOKTYPECODE,A.SQSETTLEMENT,A.T1BOOKTYPECODE,A.T1SETTLEMENT,A.T1PORTFOLIO,"; 
                lcSqlStatement += "'Invalid quantity from the Exchange.' EVENTDESCRIPTION,";
                lcSqlStatement += "A.FROMACCTTYP FROMACCTTYP";
                lcSqlStatement += "  from TREGULATORYREJREQ A";
                lcSqlStatement += "  where A.parenttaxlotnumber in (select taxlotseq from alloc)";
                // With tnIgnoremargincheck equal to 0, a row passes only when its margin violate
                // flag is 0 or null. Any other argument value drops this filter.
                if (tnIgnoremargincheck == 0)
                {
                    lcSqlStatement += " and NVL(A.marginviolateflag,0) = 0";
                }
                lcSqlStatement += " and A.firmnumber = :pc_firmnumber";
                // The VaR date, or the execution date when the VaR date is null, must fall on or
                // before tdVardate.
                lcSqlStatement += " and NVL(A.VARDATE,A.EXECUTIONDATE) <= :pd_vardate";
                // Only rejection requests carrying exactly this remark text are picked up, and the
                // same text is returned as EVENTDESCRIPTION.
                lcSqlStatement += " and A.remarks = 'Invalid quantity from the Exchange.'";
                // This is UNION, not UNION ALL, so a row produced identically by two branches is
                // returned once.
                lcSqlStatement += " union select A.TAXLOTNUMBER,abs(EXECUTIONQTY) BOQTY,abs(EXECUTIONQTY) TAXLOTQTY,";
                lcSqlStatement += "NULL EXECUTIONPRICE,";
                lcSqlStatement += "lpad(REFERENCENO,16,'0') REFERENCENO,A.TAXLOTNUMBER JOBNUMBER,REFERENCENO REFERENCENOINT,A.TAXLOTNUMBER  ALLOCATIONREFERENCENO,0 ADJQTY,";
                lcSqlStatement += "A.PRODUCTCODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCECODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCE,";
                lcSqlStatement += "A.EXCHANGECODE BOEXCHANGECODE,A.T1BOOKTYPECODE BOBOOKTYPECODE,A.T1SETTLEMENT BOSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CMBROKER,";
                lcSqlStatement += "A.TAXLOTNUMBER CLTAXLOTNUMBER,'F' DOCUMENTTYPE,A.TAXLOTNUMBER EVENTREFERENCE,";
                lcSqlStatement += "0  OPENQUANTITY,";
                lcSqlStatement += "0 TRADECOMMISSION,";
                lcSqlStatement += "SEBIMACCOUNTCODE SCHEME,0 TRADESOURCECM,";
                lcSqlStatement += "(select trustcode from tomas.tsys_cp_scheme where firmnumber = A.firmnumber and ";
                lcSqlStatement += "schemecode = A.sebimaccountcode and segmentcode = 'F' and default_cp = 1 and ";
                lcSqlStatement += "iscurrent = 1 and rownum = 1) TRUSTEE,0 CALCULATEDCOMMISSION,";
                lcSqlStatement += "A.t1PORTFOLIO PORTFOLIO,decode(A.customercode,'-',A.clusteraccount,A.customercode) HOLDER,";
                lcSqlStatement += " decode(A.customercode,'-','C','I') HOLDERTYPE,0 NEWGVTCODE,";
                lcSqlStatement += " EXECUTIONQTY CONSIDERATION,";
                lcSqlStatement += "NVL((select effectivedt from tomas.txvmaturitycharges where firmnumber = A.FIRMNUMBER";
                lcSqlStatement += " and productcode = A.productcode and instrumentcode = A.instrumentcode and";
                lcSqlStatement += " A.exchangecode = exchangecode and booktypecode = A.booktypecode";
                lcSqlStatement += " and NVL(A.settlement,ss_settlement) = settlement ";
                lcSqlStatement += "and NVL(A.settlement,ss_settlement) = sqsettlement),A.executiondate+1) BODUEDATE,";
                lcSqlStatement += "NVL(A.VAREXECUTIONPRICE,0) VENAVVALUE,NVL(A.VARDATE,A.EXECUTIONDATE) VENAVDATE,";
                lcSqlStatement += "0 SUAUTODOWNLOADFLAG,A.DEFAULTEXCHCODE DEFAULTEXCHCODE,A.DEFAULTBOOKTYPE DEFAULTBOOKTYPE,A.DEFAULTSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CLEARINGBROKER,A.AMCBOOKTYPE AMCBOOKTYPE,A.AMCBOOKTYPE AMCPORTFOLIO,0 CMADJAMT,";
                lcSqlStatement += "0  EXECUTIONAMT,";
                lcSqlStatement += "trunc(placefile_logdatetime) PLACEMENTDATE,A.CLUSTERACCOUNT CLUSTERACCOUNT,";
                lcSqlStatement += "to_char(placefile_logdatetime,'HH24:MI:SS') PLACEMENTTIME,NULL BOXMLREFNO,";
                lcSqlStatement += "A.MTFBRANCHCODE FOLIOID,NULL EVENTRATEOPT,0 COVERAMTAMORTIZATION,A.SQEXCHANGECODE,";
                lcSqlStatement += "A.SQBOOKTYPECODE,A.SQSETTLEMENT,A.T1BOOKTYPECODE,A.T1SETTLEMENT,A.T1PORTFOLIO,"; 
                lcSqlStatement += "'Invalid quantity from the Exchange.' EVENTDESCRIPTION,";
                lcSqlStatement += "A.FROMACCTTYP FROMACCTTYP";
                lcSqlStatement += "  from TREGULATORYREJREQ A";
                // Same as the first branch, but it follows parents in allocpart. Rejections tied
                // to executions closed from the file are therefore returned as well.
                lcSqlStatement += "  where A.parenttaxlotnumber in (select taxlotseq from allocpart)";
                if (tnIgnoremargincheck == 0)
                {
                    lcSqlStatement += " and NVL(A.marginviolateflag,0) = 0";
                }
                lcSqlStatement += " and A.firmnumber = :pc_firmnumber";
                lcSqlStatement += " and NVL(A.VARDATE,A.EXECUTIONDATE) <= :pd_vardate";
                lcSqlStatement += " and A.remarks = 'Invalid quantity from the Exchange.'";
                // The third branch returns the executions in alloc themselves, with the quantity
                // still unallocated. BOQTY is the absolute violate quantity. TAXLOTQTY is order
                // quantity minus child executions, minus rejection requests, minus that violate
                // quantity.
                lcSqlStatement += " union select A.TAXLOTNUMBER,";
                lcSqlStatement += "ABS(NVL(A.violateqty,0)) BOQTY,";
                // Example: an order of 500 with child executions totalling 100, rejections
                // totalling 50 and a violate quantity of 200 gives TAXLOTQTY 500 - 100 - 50 - 200
                // = 150 and BOQTY 200.
                lcSqlStatement += "NVL(A.ORDERQTY,0) - NVL(C.TOTAL_QTY,0) - NVL(D.TOTAL_QTY,0) - ABS(NVL(A.violateqty,0)) TAXLOTQTY,";
                lcSqlStatement += "A.EXECUTIONPRICE,";
                // The violate sequence number is appended before padding. Reference 12345 with
                // sequence 2 becomes 123452, then 0000000000123452.
                lcSqlStatement += "lpad(REFERENCENO||trim(violateseqno),16,'0') REFERENCENO,A.TAXLOTNUMBER  JOBNUMBER,REFERENCENO REFERENCENOINT,A.TAXLOTNUMBER  ALLOCATIONREFERENCENO,0 ADJQTY,";
                lcSqlStatement += "A.PRODUCTCODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCECODE,";
                lcSqlStatement += "A.SEBIMUNIQUEIDENTIFIER TRADESOURCE,";
                lcSqlStatement += "A.EXCHANGECODE BOEXCHANGECODE,A.BOOKTYPECODE BOBOOKTYPECODE,A.SETTLEMENT BOSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CMBROKER,";
                lcSqlStatement += "A.TAXLOTNUMBER CLTAXLOTNUMBER,'F' DOCUMENTTYPE,A.TAXLOTNUMBER EVENTREFERENCE,";                
                lcSqlStatement += "NVL(A.ORDERQTY,0) - NVL(C.TOTAL_QTY,0) - NVL(D.TOTAL_QTY,0) - ABS(NVL(A.violateqty,0))  OPENQUANTITY,";
                lcSqlStatement += "0 TRADECOMMISSION,";
                lcSqlStatement += "SEBIMACCOUNTCODE SCHEME,0 TRADESOURCECM,";
                lcSqlStatement += "(select trustcode from tomas.tsys_cp_scheme where firmnumber = A.firmnumber and ";
                lcSqlStatement += "schemecode = A.sebimaccountcode and segmentcode = 'F' and default_cp = 1 and ";
                lcSqlStatement += "iscurrent = 1 and rownum = 1) TRUSTEE,0 CALCULATEDCOMMISSION,";
                lcSqlStatement += "A.PORTFOLIO,decode(A.customercode,'-',A.clusteraccount,A.customercode) HOLDER,";
                lcSqlStatement += " decode(A.customercode,'-','C','I') HOLDERTYPE,0 NEWGVTCODE,";
                // CONSIDERATION keeps the violate quantity in, while EXECUTIONAMT takes it out.
                // With a price of 10 in the example above, consideration is (500 - 100 - 50) * 10
                // = 3500 and the execution amount is 150 * 10 = 1500.
                lcSqlStatement += "(NVL(NVL(A.ORDERQTY,0) - NVL(C.TOTAL_QTY,0),0) - NVL(D.TOTAL_QTY,0))";
                lcSqlStatement += " * NVL(A.EXECUTIONPRICE,0) CONSIDERATION,";
                lcSqlStatement += "NVL((select effectivedt from tomas.txvmaturitycharges where firmnumber = A.FIRMNUMBER";
                lcSqlStatement += " and productcode = A.productcode and instrumentcode = A.instrumentcode and";
                lcSqlStatement += " A.exchangecode = exchangecode and booktypecode = A.booktypecode";
                lcSqlStatement += " and NVL(A.settlement,ss_settlement) = settlement ";
                lcSqlStatement += "and NVL(A.settlement,ss_settlement) = sqsettlement),A.executiondate+1) BODUEDATE,";
                lcSqlStatement += "NVL(A.VAREXECUTIONPRICE,0) VENAVVALUE,NVL(A.VARDATE,A.EXECUTIONDATE) VENAVDATE,";
                lcSqlStatement += "0 SUAUTODOWNLOADFLAG,A.DEFAULTEXCHCODE DEFAULTEXCHCODE,A.DEFAULTBOOKTYPE DEFAULTBOOKTYPE,A.DEFAULTSETTLEMENT,";
                lcSqlStatement += "A.CLEARINGBROKER CLEARINGBROKER,A.AMCBOOKTYPE AMCBOOKTYPE,A.AMCBOOKTYPE AMCPORTFOLIO,0 CMADJAMT,";
                lcSqlStatement += "NVL(A.EXECUTIONPRICE,0)*(NVL(A.ORDERQTY,0) - NVL(C.TOTAL_QTY,0) - NVL(D.TOTAL_QTY,0) - ABS(NVL(A.violateqty,0)))  EXECUTIONAMT,";
                lcSqlStatement += "trunc(placefile_logdatetime) PLACEMENTDATE,A.CLUSTERACCOUNT CLUSTERACCOUNT,";
                lcSqlStatement += "to_char(placefile_logdatetime,'HH24:MI:SS') PLACEMENTTIME,NULL BOXMLREFNO,";
                lcSqlStatement += "A.MTFBRANCHCODE FOLIOID,NULL EVENTRATEOPT,0 COVERAMTAMORTIZATION,A.SQEXCHANGECODE,";
                lcSqlStatement += "A.SQBOOKTYPECODE,A.SQSETTLEMENT,A.T1BOOKTYPECODE,A.T1SETTLEMENT,A.T1PORTFOLIO,"; 
                lcSqlStatement += "'Invalid quantity from the Exchange.' EVENTDESCRIPTION, A.FROMACCTTYP FROMACCTTYP";
                lcSqlStatement += "  from tomas.TSEBIMTFMSORDER_EXECUTION A";
                lcSqlStatement += "  LEFT OUTER JOIN ";
                // C totals the open quantity of child executions by parent run number, skipping
                // statuses 0 and 9. D totals the open quantity of rejection requests by parent.
                // Both are left joins, so a parent with no children gets null totals, which NVL
                // turns into 0.
                lcSqlStatement += "                (SELECT NVL(count(x.taxlotseq),0) COUNT_QTY, NVL(SUM(x.openquantity),0) TOTAL_QTY, PARENT_TAXLOTRUNNUMBER";
                lcSqlStatement += "                FROM tomas.TSEBIMTFMSORDER_EXECUTION X where x.firmnumber = :pc_firmnumber AND x.status NOT IN (0,9)  GROUP BY PARENT_TAXLOTRUNNUMBER) C";
                lcSqlStatement += "                ON(A.taxlotseq = C.PARENT_TAXLOTRUNNUMBER)";
                lcSqlStatement += "                LEFT OUTER JOIN";
                lcSqlStatement += "                (SELECT NVL(count(x.taxlotseq),0) COUNT_QTY, NVL(SUM(x.openquantity),0) TOTAL_QTY, parenttaxlotnumber";
                lcSqlStatement += "                FROM tomas.TREGULATORYREJREQ X where x.firmnumber = :pc_firmnumber  GROUP BY parenttaxlotnumber) D";
                lcSqlStatement += "                ON(A.taxlotseq = D.parenttaxlotnumber)";
                lcSqlStatement += "  where A.firmnumber = :pc_firmnumber";
                lcSqlStatement += " and A.taxlotseq in (select taxlotseq from alloc)";
                // Executions with nothing left after those deductions are excluded, so TAXLOTQTY
                // is always positive in this branch.
                lcSqlStatement += " and NVL(A.ORDERQTY,0) - NVL(C.TOTAL_QTY,0) - NVL(D.TOTAL_QTY,0) - ABS(NVL(A.violateqty,0))  > 0";
               
                #endregion
                #region SAP book creation

                // The adapter is stored on loLdcommon rather than in a local, which is why the
                // finally block disposes and clears that field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Binding by name lets one parameter fill every occurrence of a placeholder, such
                // as :pc_firmnumber, which appears in several subqueries.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_firmnumber", OracleDbType.Varchar2, loLdcommon.gcFirmnumber, ParameterDirection.Input);
                // .Date drops the time of day from both date arguments before they are bound.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pd_transactiondate", OracleDbType.Date, tdTransactiondate.Date, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pd_vardate", OracleDbType.Date, tdVardate.Date, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_exchangecode", OracleDbType.Varchar2, tcExchangecode, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_booktypecode", OracleDbType.Varchar2, tcBooktypecode, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_sqexchangecode", OracleDbType.Varchar2, tcSqExchangecode, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_sqbooktypecode", OracleDbType.Varchar2, tcSqbooktypcode, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_t1sqbooktypecode", OracleDbType.Varchar2, tcT1Sqbooktypcode, ParameterDirection.Input);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pc_t1booktypecode", OracleDbType.Varchar2, tcT1Booktypecode, ParameterDirection.Input);
                // Fill runs the whole statement at once. An Oracle error here reaches the catch
                // block before any transaction exists.
                loLdcommon.moDataadapter.Fill(loSapExecution);
                // An empty result skips the transaction and every write, and the empty table is
                // still returned.
                if (loSapExecution.Rows.Count != 0)
                {
                    // Writes to tebi_order from here on share one transaction, so the amendments
                    // and inserts are committed together or rolled back together.
                    trans = loLdcommon.gcConn.BeginTransaction();
                    // The transaction is attached to a fresh command, which serves both the update
                    // and the insert below.
                    loCommand = loLdcommon.gcConn.CreateCommand();
                    loCommand.Transaction = trans;

                    // The lists are parallel per output row. Rows on either quantity path add to
                    // jobnumber, referencenumber and orderprice. Only rows whose BOQTY exceeds
                    // TAXLOTQTY add to taxlotquantity and the remaining lists, so those lists can
                    // be shorter.
                    var jobnumber = new List<long>();
                    var referencenumber = new List<long>();
                    var orderprice = new List<double>();
                    var taxlotquantity = new List<long>();
                    var eventreference = new List<long>();
                    var openquantity = new List<double>();
                    var holder = new List<string>();
                    var schemecode = new List<string>();
                    var productcode = new List<int>();
                    var clusteraccount = new List<string>();
                    var boexchangecode = new List<string>();
                    var bobooktypecode = new List<string>();
                    var bosettlement = new List<int>();
                    var sqexchangecode = new List<string>();
                    var sqbooktypecode = new List<string>();
                    var sqsettlement = new List<int>();
                    var tradecommission = new List<double>();
                    var consideration = new List<double>();
                    var portfolio = new List<string>();
                    var venavvalue = new List<double>();
                    var trustee = new List<int>();
                    var lnViolateqty = 0.0;
                    lcSqlStatement = string.Empty;

                    // Each row is sorted by quantity. The equality test converts both values with
                    // Convert.ToInt32, which rounds fractions; the greater-than test compares
                    // BOQTY as a double. Rows where BOQTY is below TAXLOTQTY take neither path and
                    // cause no write. For example, an order of 500 with totals 100 and 50 and a
                    // violate quantity of 30 gives TAXLOTQTY 320 against BOQTY 30, so the row is
                    // skipped.
                    for (var lnCounter = 0; lnCounter <= loSapExecution.Rows.Count - 1; lnCounter++)
                    {
                        if (Convert.ToInt32(loSapExecution.Rows[lnCounter]["TAXLOTQTY"]) ==
                            Convert.ToInt32(loSapExecution.Rows[lnCounter]["BOQTY"]))
                        {
                            // Equal quantities only amend an existing order. The job number, the
                            // padded reference read back as a number, and the absolute quantity
                            // are stored.
                            jobnumber.Add(Convert.ToInt64(loSapExecution.Rows[lnCounter]["JOBNUMBER"]));
                            // Convert.ToInt64 parses the zero-padded reference text, so the
                            // leading zeros vanish. A reference holding non-digits would throw and
                            // end the method with null.
                            referencenumber.Add(Convert.ToInt64(loSapExecution.Rows[lnCounter]["REFERENCENO"]));
                            orderprice.Add(Math.Abs(Convert.ToInt32(loSapExecution.Rows[lnCounter]["TAXLOTQTY"])));
                        }
                        else if (Convert.ToDouble(loSapExecution.Rows[lnCounter]["BOQTY"]) >
                                 Convert.ToInt32(loSapExecution.Rows[lnCounter]["TAXLOTQTY"]))
                        {
                            // The amendment records the excess of BOQTY over TAXLOTQTY. With BOQTY
                            // 200 and TAXLOTQTY 150, the value is 50.
                            lnViolateqty = Convert.ToDouble(loSapExecution.Rows[lnCounter]["BOQTY"]) -
                                           Convert.ToInt32(loSapExecution.Rows[lnCounter]["TAXLOTQTY"]);
                            jobnumber.Add(Convert.ToInt64(loSapExecution.Rows[lnCounter]["JOBNUMBER"]));
                            referencenumber.Add(Convert.ToInt64(loSapExecution.Rows[lnCounter]["REFERENCENO"]));
                            orderprice.Add(lnViolateqty);
                            // taxlotquantity collects the row's JOBNUMBER, and its count decides
                            // whether the insert runs.
                            taxlotquantity.Add(Convert.ToInt64(loSapExecution.Rows[lnCounter]["JOBNUMBER"]));
                            eventreference.Add(lnViolateqty==0? Convert.ToInt64(loSapExecution.Rows[lnCounter]["REFERENCENO"]):0);
                            // Holds the row's TAXLOTQTY, rounded by Convert.ToInt32.
                            openquantity.Add(Convert.ToInt32(loSapExecution.Rows[lnCounter]["TAXLOTQTY"]));
                            productcode.Add(tnProductcode);
                            schemecode.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["SCHEME"]));
                            holder.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["HOLDER"]));
                            boexchangecode.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["BOEXCHANGECODE"]));
                            bobooktypecode.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["BOBOOKTYPECODE"]));
                            bosettlement.Add(Convert.ToInt32(loSapExecution.Rows[lnCounter]["BOSETTLEMENT"]));
                            clusteraccount.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["CLUSTERACCOUNT"]));
                            tradecommission.Add(Convert.ToDouble(loSapExecution.Rows[lnCounter]["TRADECOMMISSION"]));
                            consideration.Add(Convert.ToDouble(loSapExecution.Rows[lnCounter]["CONSIDERATION"]));
                            portfolio.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["PORTFOLIO"]));
                            venavvalue.Add(Convert.ToDouble(loSapExecution.Rows[lnCounter]["VENAVVALUE"]));
                            // TRUSTEE is null when no default scheme row exists. Convert.ToInt32
                            // rejects DBNull, so such a row ends the method in the catch block.
                            trustee.Add(Convert.ToInt32(loSapExecution.Rows[lnCounter]["TRUSTEE"]));
                            sqexchangecode.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["SQEXCHANGECODE"]));
                            sqbooktypecode.Add(Convert.ToString(loSapExecution.Rows[lnCounter]["SQBOOKTYPECODE"]));
                            sqsettlement.Add(Convert.ToInt32(loSapExecution.Rows[lnCounter]["SQSETTLEMENT"]));
                        }
                    }
                    // One set of parameter objects serves both statements. The insert reassigns
                    // the job-number, reference, order-price and firm-number values before reuse.
                    var pnJobnumber = new OracleParameter("pnJobnumber", OracleDbType.Int64, ParameterDirection.Input);
                    var pnReferencenumber = new OracleParameter("pnReferencenumber", OracleDbType.Int64,
                        ParameterDirection.Input);
                    var pnBoexchangecode = new OracleParameter("pnBoexchangecode", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnBobooktypecode = new OracleParameter("pnBobooktypecode", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnBosettlement = new OracleParameter("pnBosettlement", OracleDbType.NChar,
                        ParameterDirection.Input);
                    var pnClusteraccount = new OracleParameter("pnClusteraccount", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnScheme = new OracleParameter("pcScheme", OracleDbType.Char, ParameterDirection.Input);
                    var pnOrderprice = new OracleParameter("pnOrderprice", OracleDbType.Double,
                        ParameterDirection.Input);
                    var pnTradecommission = new OracleParameter("pnTradecommission", OracleDbType.Double,
                        ParameterDirection.Input);
                    var pnConsideration = new OracleParameter("pnConsideration", OracleDbType.Double,
                        ParameterDirection.Input);
                    var pnPortfolio = new OracleParameter("pnPortfolio", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnHolder = new OracleParameter("pnHolder", OracleDbType.Char, ParameterDirection.Input);
                    var pnTrustee = new OracleParameter("pnTrustee", OracleDbType.NChar, ParameterDirection.Input);
                    var pnVenavvalue = new OracleParameter("pnVenavvalue", OracleDbType.NChar,
                        ParameterDirection.Input);
                    var pnSqexchangecode = new OracleParameter("pnSqexchangecode", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnSqbooktypecode = new OracleParameter("pnSqbooktypecode", OracleDbType.Char,
                        ParameterDirection.Input);
                    var pnSqsettlement = new OracleParameter("pnSqsettlement", OracleDbType.Int64,
                        ParameterDirection.Input);
                    var pcFirmnumber = new OracleParameter("pcFirmnumber", OracleDbType.Varchar2,
                        ParameterDirection.Input);
                    var pdTransactiondate = new OracleParameter("pdTransactiondate", OracleDbType.Date,
                        ParameterDirection.Input);

                    // Amends existing tebi_order rows found by firm and reference number. It sets
                    // event nature AMD, turns a null event process status into 0 and leaves other
                    // status values unchanged. Array binding runs the update once per entry of
                    // jobnumber.
                    if (jobnumber.Count > 0)
                    {
                        lcSqlStatement = "UPDATE tomas.tebi_order set taxlotquantity=:pn_orderprice";
                        lcSqlStatement += ",eventreference_actual=:pn_jobnumber,event_nature='AMD',";
                        lcSqlStatement += "PROCESS_STATUS_EVENT=nvl(PROCESS_STATUS_EVENT,0) where firmnumber = :pc_firmnumber";
                        lcSqlStatement += " and referenceno = :pn_referencenumber";
                        loCommand.CommandText = lcSqlStatement;
                        loCommand.ArrayBindCount = Convert.ToInt32(jobnumber.Count());
                        loCommand.Parameters?.Clear();
                        pnOrderprice.Value = orderprice.ToArray();
                        pnJobnumber.Value = jobnumber.ToArray();
                        pnReferencenumber.Value = referencenumber.ToArray();
                        // The firm number is repeated to the batch length because every parameter
                        // of an array-bound command needs one value per execution.
                        pcFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, jobnumber.Count).ToArray();
                        loCommand.Parameters.Add(pnOrderprice);                        
                        loCommand.Parameters.Add(pnJobnumber);
                        loCommand.Parameters.Add(pcFirmnumber);
                        loCommand.Parameters.Add(pnReferencenumber);
                        loCommand.ExecuteNonQuery();
                    }

                    // New order rows are inserted only for rows whose BOQTY exceeded TAXLOTQTY.
                    if (taxlotquantity.Count > 0)
                    {
                        #region Insert

                        // Besides the bound values, each new order gets fixed settings: product
                        // type F, order status O, event nature NEW, the database time as event
                        // time, remark SEBI_MTF_FILE, process status 4 and authorized status Y.
                        lcSqlStatement = " insert into TEBI_ORDER (companycode,jobnumber,eventreference,boexchangecode,bobooktypecode,bosettlement,";
                        lcSqlStatement += "clusteraccount,scheme,taxlotquantity,tradecommission,consideration,portfolio,holder,trustee,venavvalue,";
                        lcSqlStatement += "sqexchangecode,sqbooktypecode,sqsettlement,productcode,instrumentcode,instructiontimestamp,";
                        lcSqlStatement += "product_type,orderstatus,event_nature,eventdateandtime,remark,processstatus,authorizedstatus)";
                        lcSqlStatement += " values (:pc_firmnumber,:pn_taxlotnumber,:pn_eventreference,:pc_boexchangecode,:pc_bobooktypecode,:pn_bosettlement,";
                        lcSqlStatement += ":pc_clusteraccount,:pc_scheme,ABS(:pn_orderprice),:pn_tradecommission,:pn_consideration,";
                        lcSqlStatement += ":pc_portfolio,:pc_holder,:pn_trustee,:pn_venavvalue,";
                        lcSqlStatement += ":pc_sqexchangecode,:pc_sqbooktypecode,:pn_sqsettlement,";
                        // The product code is written into the text. The instrument is the
                        // smallest instrument code found for that product in
                        // tsebimtfmsorder_execution, so every inserted row gets the same value.
                        lcSqlStatement += tnProductcode.ToString() + ",(select min(instrumentcode) from tomas.tsebimtfmsorder_execution where productcode = " + tnProductcode.ToString() + "),";
                        lcSqlStatement += ":pd_transactiondate,'F','O','NEW',sysdate,'SEBI_MTF_FILE',4,'Y')";
                        loCommand.CommandText = lcSqlStatement;
                        loCommand.ArrayBindCount = Convert.ToInt32(taxlotquantity.Count());
                        // Clearing drops the update's four parameters, so only the insert's
                        // parameters, all sized to the taxlotquantity count, are attached.
                        loCommand.Parameters?.Clear();
                        pnJobnumber.Value = taxlotquantity.ToArray();
                        pnReferencenumber.Value = eventreference.ToArray();
                        pnBoexchangecode.Value = boexchangecode.ToArray();
                        pnBobooktypecode.Value = bobooktypecode.ToArray();
                        pnBosettlement.Value = bosettlement.ToArray();
                        pnClusteraccount.Value = clusteraccount.ToArray();
                        pnScheme.Value = schemecode.ToArray();
                        pnOrderprice.Value = openquantity.ToArray();
                        pnTradecommission.Value = tradecommission.ToArray();
                        pnConsideration.Value = consideration.ToArray();
                        pnPortfolio.Value = portfolio.ToArray();
                        pnHolder.Value = holder.ToArray();
                        pnTrustee.Value = trustee.ToArray();
                        pnVenavvalue.Value = venavvalue.ToArray();
                        pnSqexchangecode.Value = sqexchangecode.ToArray();
                        pnSqbooktypecode.Value = sqbooktypecode.ToArray();
                        pnSqsettlement.Value = sqsettlement.ToArray();
                        pcFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, taxlotquantity.Count).ToArray();
                        // The transaction date, without its time, is repeated once per inserted
                        // row.
                        pdTransactiondate.Value = Enumerable.Repeat(tdTransactiondate.Date, taxlotquantity.Count).ToArray();

                        loCommand.Parameters.Add(pcFirmnumber);
                        loCommand.Parameters.Add(pnJobnumber);                       
                        loCommand.Parameters.Add(pnReferencenumber);                        
                        loCommand.Parameters.Add(pnBoexchangecode);
                        loCommand.Parameters.Add(pnBobooktypecode);
                        loCommand.Parameters.Add(pnBosettlement);
                        loCommand.Parameters.Add(pnClusteraccount);
                        loCommand.Parameters.Add(pnScheme);
                        loCommand.Parameters.Add(pnOrderprice);
                        loCommand.Parameters.Add(pnTradecommission);
                        loCommand.Parameters.Add(pnConsideration);
                        loCommand.Parameters.Add(pnPortfolio);
                        loCommand.Parameters.Add(pnHolder);
                        loCommand.Parameters.Add(pnTrustee);
                        loCommand.Parameters.Add(pnVenavvalue);
                        loCommand.Parameters.Add(pnSqexchangecode);
                        loCommand.Parameters.Add(pnSqbooktypecode);
                        loCommand.Parameters.Add(pnSqsettlement);
                        loCommand.Parameters.Add(pdTransactiondate);
                        loCommand.ExecuteNonQuery();

                        #endregion
                    }
                    // Commit makes the amendments and inserts permanent together. An exception
                    // before this point is rolled back in the catch block.
                    trans.Commit();
                    // After the commit, the parameter objects and lists are disposed, cleared and
                    // released; none of them is used again.
                    pnJobnumber?.Dispose();
                    pnReferencenumber?.Dispose();
                    pnBoexchangecode?.Dispose();
                    pnBobooktypecode?.Dispose();
                    pnBosettlement?.Dispose();
                    pnClusteraccount?.Dispose();
                    pnScheme?.Dispose();
                    pnOrderprice?.Dispose();
                    pnTradecommission?.Dispose();
                    pnConsideration?.Dispose();
                    pnPortfolio?.Dispose();
                    pnHolder?.Dispose();
                    pnTrustee?.Dispose();
                    pnVenavvalue?.Dispose();
                    pnSqexchangecode?.Dispose();
                    pnSqbooktypecode?.Dispose();
                    pnSqsettlement?.Dispose();
                    pcFirmnumber?.Dispose();
                    pdTransactiondate?.Dispose();

                    pnJobnumber = null;
                    pnReferencenumber = null;
                    pnBoexchangecode = null;
                    pnBobooktypecode = null;
                    pnBosettlement = null;
                    pnClusteraccount = null;
                    pnScheme = null;
                    pnOrderprice = null;
                    pnTradecommission = null;
                    pnConsideration = null;
                    pnPortfolio = null;
                    pnHolder = null;
                    pnTrustee = null;
                    pnVenavvalue = null;
                    pnSqexchangecode = null;
                    pnSqbooktypecode = null;
                    pnSqsettlement = null;
                    pcFirmnumber = null;
                    pdTransactiondate = null;
                    jobnumber?.Clear();
                    referencenumber?.Clear();
                    orderprice?.Clear();
                    taxlotquantity?.Clear();
                    eventreference?.Clear();
                    openquantity?.Clear();
                    holder?.Clear();
                    schemecode?.Clear();
                    productcode?.Clear();
                    clusteraccount?.Clear();
                    boexchangecode?.Clear();
                    bobooktypecode?.Clear();
                    bosettlement?.Clear();
                    sqexchangecode?.Clear();
                    sqbooktypecode?.Clear();
                    sqsettlement?.Clear();
                    tradecommission?.Clear();
                    consideration?.Clear();
                    portfolio?.Clear();
                    venavvalue?.Clear();
                    trustee?.Clear();
                    jobnumber = null;
                    referencenumber = null;
                    orderprice = null;
                    taxlotquantity = null;
                    eventreference = null;
                    openquantity = null;
                    holder = null;
                    schemecode = null;
                    productcode = null;
                    clusteraccount = null;
                    boexchangecode = null;
                    bobooktypecode = null;
                    bosettlement = null;
                    sqexchangecode = null;
                    sqbooktypecode = null;
                    sqsettlement = null;
                    tradecommission = null;
                    consideration = null;
                    portfolio = null;
                    venavvalue = null;
                    trustee = null;
                }
                #endregion

                // trans is disposed whether or not rows were found. When it was never begun it is
                // still null and the call does nothing.
                trans?.Dispose();
                trans = null;
                // Clears and disposes the command in use, which is the transaction-bound one when
                // rows were found.
                loCommand?.Parameters.Clear();
                loCommand?.Dispose();
                loCommand = null;
                // The connection is closed before returning, and the finally block then disposes
                // it too.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loSebimtfexecution?.Dispose();
                loSebimtfexecution = null;
                // Returns every queried row, including those that took neither quantity path and
                // caused no write.
                return loSapExecution;
            }
            catch (Exception ex)
            {
                var procLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\.cs:line (\d+)$"))
                {
                    // The match position is positive whenever the match does not begin the trace,
                    // so any trace that carries a file path passes this check.
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\.cs:line (\d+)$").Index) >0)
                    {
                        procLine =
                            Convert.ToInt32(
                                System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\.cs:line (\d+)$").Groups[1].Value);
                    }
                }

                // The message combines the exception text, the current method name and the
                // captured number, and it replaces any earlier gcErrormessage.
                loLdcommon.gcErrormessage = @"Exception : " + ex.Message + Environment.NewLine + @"Class Name : " +
                                            MethodInfo.GetCurrentMethod().Name + ":" + procLine;
                // The log entry includes lcSqlStatement, the last SQL text assigned. Once rows are
                // found that text is empty until the update or insert is built, so a failure in
                // the row loop logs an empty statement.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress,
                    lcSqlStatement);

                // Rollback happens only when a transaction was begun and is still attached to its
                // connection. The two earlier updates on the file's executions are not part of it.
                if (trans != null && trans.Connection != null) trans.Rollback();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Every failure returns null, so callers tell success from failure by the return
                // value and read gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns after the
                // checks. It disposes the adapter and the connection and sets gcConn to null, so
                // loLdcommon needs a new connection before any further call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
