-- Transactiontransfer: stocks offered for MTF transfer and the customer relations of a firm.
CREATE TABLE vsebimgu (
  business_id      CHAR(1),
  local_memo       VARCHAR2(60),
  row_num          NUMBER(5),
  guar_value       NUMBER(15,2),
  org_guar         NUMBER(15,2),
  guar_point       NUMBER(9,4),
  stock_code       VARCHAR2(12),
  cust_code        VARCHAR2(10),
  targetid         VARCHAR2(10),
  vardate          VARCHAR2(10),
  source_type      CHAR(1),
  checkok          CHAR(1),
  chk_notenufamt   CHAR(1),
  chk_todaybuy     CHAR(1),
  chk_todaysell    CHAR(1),
  transfer_shares  NUMBER(12),
  org_shares       NUMBER(12),
  tw_datavalue     NUMBER(15,2),
  org_datavalue    NUMBER(15,2),
  freezearkind     CHAR(1),
  data_kind        CHAR(1),
  chk_terminate    CHAR(1),
  cexist_cust      CHAR(1),
  trans_flg        CHAR(1),
  remarks          VARCHAR2(100),
  depart_id        VARCHAR2(10),
  branch_id        VARCHAR2(10),
  elim_onnrmlstk   CHAR(1),
  stoch_flg        CHAR(1),
  sendorg_id       VARCHAR2(4),
  chk_limamt       CHAR(1),
  product          VARCHAR2(4)
);

CREATE TABLE cust_rel (
  sendorg_id      VARCHAR2(4),
  cust_code       VARCHAR2(10),
  row_num         NUMBER(5),
  mgr_emp         VARCHAR2(10),
  sub_mgr_emp     VARCHAR2(10),
  dealer_emp      VARCHAR2(10),
  cur_dealer_emp  VARCHAR2(10),
  teamldr_emp     VARCHAR2(10),
  intro_emp       VARCHAR2(10),
  rel_emp         VARCHAR2(10)
);

-- Sebimtfglobalpositions: settlement holdings, their scrips and depositories, the clients' banks
-- and the MTF margin payable.
CREATE TABLE settlement (
  firmnumber VARCHAR2(4), acctno VARCHAR2(16), exchangecode VARCHAR2(10), scripcode VARCHAR2(12), booktypecode VARCHAR2(10),
  settlementno NUMBER(10), cleardate DATE, inputdate DATE, trtype NUMBER(3), orderno VARCHAR2(10), acctype VARCHAR2(2),
  cltaggrtype VARCHAR2(2), sltaggrtype VARCHAR2(2), umid VARCHAR2(10), delorout VARCHAR2(10), umrefid VARCHAR2(10),
  producttype VARCHAR2(10), transtranid VARCHAR2(20), qty NUMBER
);

CREATE TABLE eqmaster (
  exchangecode VARCHAR2(10), scripcode VARCHAR2(12), tagfor VARCHAR2(10), eqboid VARCHAR2(16), isincode VARCHAR2(12),
  marketsegment VARCHAR2(10)
);

CREATE TABLE deliverydp (eqboid VARCHAR2(16), ddpmid NUMBER(10), rcheno VARCHAR2(16));

-- A client: its depository and bank, its identity, and its branch, family and dealers.
CREATE TABLE client1 (
  ddpmid NUMBER(10), bankcode VARCHAR2(10), idenno VARCHAR2(20), idencode VARCHAR2(2), cl_code VARCHAR2(10),
  cl_name VARCHAR2(60), firm_number VARCHAR2(4), branch_code VARCHAR2(10), brok_sub_applicable VARCHAR2(1),
  pro_cli VARCHAR2(1), family NUMBER(10), sub_family NUMBER(10), cust_dealer NUMBER(10), cur_dealer NUMBER(10),
  teamleader NUMBER(10), introducer NUMBER(10), relationship NUMBER(10)
);

CREATE TABLE sebimtf_bankwise_mapping (b_bankcode VARCHAR2(10), sebimtfcode VARCHAR2(10));

CREATE TABLE stockper (
  exchangecode VARCHAR2(10), scripcode VARCHAR2(12), tdate DATE, pos NUMBER, isincode VARCHAR2(12), marketsegment VARCHAR2(10),
  exchboid VARCHAR2(16), boid VARCHAR2(16), distmode VARCHAR2(2), eqboid VARCHAR2(16), r_h VARCHAR2(1), idenno VARCHAR2(20),
  idencode VARCHAR2(2)
);

CREATE TABLE sebim_exp_margin (
  firmnumber VARCHAR2(4), acno VARCHAR2(20), debitamt NUMBER, tradeamt DATE, exchcode VARCHAR2(10), booktypecode VARCHAR2(10),
  settlementno NUMBER(10), ecolumn VARCHAR2(2), bankcode VARCHAR2(10), sebimtf_bankcode VARCHAR2(10), pamount NUMBER
);

-- Ctcldefaultsqoff: the day's ISINs of the RMS limits and the CTCL clients with their client types.
CREATE TABLE mis_rms_bef_trdlimit_isin_data (
  firm_no VARCHAR2(4), fn_value_date DATE, param_update VARCHAR2(100), client_name VARCHAR2(60), fn_isin VARCHAR2(12),
  ct_defaults_allown NUMBER(1), ct_defaults_action NUMBER(1), ct_grace_days NUMBER(3)
);

CREATE TABLE exchange_mst (exchange_code VARCHAR2(10), segment_ind VARCHAR2(1), chk_exchange_ind VARCHAR2(1));

CREATE TABLE book_type_mst (
  exchange_code VARCHAR2(10), book_type_code VARCHAR2(10), settlement_no NUMBER(10), t1bt_code VARCHAR2(10), t1settlement_no NUMBER(10)
);

CREATE TABLE sett_type_mst (exchange_code VARCHAR2(10), book_type_code VARCHAR2(10), settlement_no NUMBER(10), t30isalive VARCHAR2(1));

CREATE TABLE stk_exchange (exchange_code VARCHAR2(10), stk_exc_book_type VARCHAR2(10));

CREATE TABLE client_ctcl_cp (
  client_code VARCHAR2(10), exchange_ctcl_mtf VARCHAR2(10), generate_ind VARCHAR2(1), segment_ind VARCHAR2(1),
  demat_allow VARCHAR2(1), ct_code VARCHAR2(10), shortw VARCHAR2(12)
);

CREATE TABLE client_broker_accounts (client_code VARCHAR2(10), exchange_ctcl_mtf VARCHAR2(10));

CREATE TABLE client_master (
  client_code VARCHAR2(10), firm_no VARCHAR2(4), cl_type VARCHAR2(10), ho_code VARCHAR2(10), branch_code VARCHAR2(10),
  family_code VARCHAR2(10), subbroker_code VARCHAR2(10), dealer_code VARCHAR2(10), cur_dealer_code VARCHAR2(10),
  teamleader_code VARCHAR2(10), introducer_code VARCHAR2(10)
);

CREATE TABLE client_types_mst (
  ct_code VARCHAR2(10), ct_grace_days NUMBER(3), ct_grace_days_mf NUMBER(3), ct_defaults_allown NUMBER(1),
  ct_penalty_allow NUMBER(1), ct_defaults_action NUMBER(1)
);

CREATE TABLE isys_branch (branch_code VARCHAR2(10), ho_code VARCHAR2(10));

CREATE TABLE isys_subbranch (branch_code VARCHAR2(10), login_name VARCHAR2(20), user_id VARCHAR2(20));

-- Sebimtffundedstocks: the families' stock movements and the stocks, systems and brokers they name.
CREATE TABLE stockmovements (
  firmnumber VARCHAR2(4), familycode VARCHAR2(10), fundcode NUMBER(6), productcode NUMBER(6), productsubtype NUMBER(6),
  producttype VARCHAR2(2), transactiontype VARCHAR2(4), transactiondate DATE, transcode NUMBER(3), originalbonustransum VARCHAR2(3),
  pledgeaction VARCHAR2(1), pledgestockmovement VARCHAR2(10), recorddata VARCHAR2(20), actualquantity NUMBER, actualamount NUMBER,
  quantity NUMBER, originalquantity NUMBER, amount NUMBER, dividendrate NUMBER, tardcode VARCHAR2(10), servicetax NUMBER,
  junamount NUMBER, faceprice NUMBER, acqrate NUMBER, loanamount NUMBER, shortterm NUMBER, paymentdate DATE, sqoff1 VARCHAR2(1),
  sqoff2 VARCHAR2(1), sebitransferdt DATE, duedate DATE, prepaymentaction NUMBER(1), created DATE
);

CREATE TABLE stockmaster (firmnumber VARCHAR2(4), productcode NUMBER(6), description VARCHAR2(60));

CREATE TABLE family (
  firmnumber VARCHAR2(4), jiffykey VARCHAR2(12), familycode VARCHAR2(10), bankcode VARCHAR2(10), bankbranch VARCHAR2(10),
  branchcode VARCHAR2(10), accountnumber VARCHAR2(20), sharedplid VARCHAR2(16)
);

CREATE TABLE stocksystems (firmnumber VARCHAR2(4), productcode NUMBER(6), producttype VARCHAR2(2), productstype VARCHAR2(6), exchangecode VARCHAR2(6));

CREATE TABLE brokers (brokercode VARCHAR2(6), exchangecode VARCHAR2(6));

CREATE TABLE parameters (fieldname VARCHAR2(30), val VARCHAR2(30));

CREATE TABLE cmbpsbroker (brokercode VARCHAR2(6));

-- Sebimtfpoastocks: the depository's POA positions, sales, pledges and daily positions (globaldp),
-- the symbols, limits and credit flags (globalsm), the ELM prices and eKYC repledge values
-- (globalmx) and the POA eligibility (globalst).
CREATE TABLE globaldp.dpms_kyootn (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), subbranchcode VARCHAR2(10), branchcode VARCHAR2(10), familycode VARCHAR2(10),
  subfamilycode VARCHAR2(10), dealercode VARCHAR2(10), teamleadercode VARCHAR2(10), transactiontype VARCHAR2(2),
  paidkycqty NUMBER DEFAULT 0, negotiatedboardqty NUMBER DEFAULT 0, mtfeligiblequantity NUMBER DEFAULT 0,
  odmpnormalqty NUMBER DEFAULT 0, odmppledgedqty NUMBER DEFAULT 0, bopledgedqty NUMBER DEFAULT 0, tradevalue NUMBER,
  tradedate DATE, trans VARCHAR2(10), isinpledgedtype VARCHAR2(10), creationstatus VARCHAR2(10)
);

CREATE TABLE globaldp.dpmr_trans_history (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), saletype VARCHAR2(2), settleno VARCHAR2(10), tradedate DATE, vardate DATE,
  varprocessdate DATE
);

CREATE TABLE globaldp.dpmr_pledge_release (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), pledgetype VARCHAR2(2), settleno VARCHAR2(10), tradedate DATE,
  varprocessdate DATE
);

CREATE TABLE globaldp.dpms_kyoosld (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), settleno VARCHAR2(10), soldqty NUMBER, odpledgedqty NUMBER,
  applyeligiblemargin NUMBER(1), possettledmarginprice NUMBER, scripcategory VARCHAR2(20)
);

CREATE TABLE globaldp.dpmr_daily_positions (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), qty NUMBER, fixt_qty NUMBER, tradedate DATE, segmentcode VARCHAR2(2),
  diliveryordernumber NUMBER, trans VARCHAR2(10)
);

CREATE TABLE globalst.sist_poaelmon (
  eligiblepercentage NUMBER, exchangesegmentcode VARCHAR2(10), isincode VARCHAR2(12), segmentcode VARCHAR2(2),
  yearcode NUMBER(4), validfrom DATE, validto DATE
);

CREATE TABLE globalsm.simt_symbol_year (
  yearcode NUMBER(4), exchangesegmentcode VARCHAR2(10), class2code VARCHAR2(10), isincode VARCHAR2(12), isactive NUMBER(1),
  symbolcode VARCHAR2(20)
);

CREATE TABLE globalmx.dpms_elgmon_price (
  firmnumber VARCHAR2(4), exchangesegmentcode VARCHAR2(10), isincode VARCHAR2(12), limitpercentageamount NUMBER,
  limitpercentagevalue NUMBER, haircutpercentage NUMBER, tradeprice NUMBER, marginprice NUMBER, priceflag NUMBER(1), tradedate DATE
);

CREATE TABLE globalsm.sism_stand_settinglimit (
  firmnumber VARCHAR2(4), segmentcode VARCHAR2(2), processflag NUMBER(1), exchangesegmentcode VARCHAR2(10), isincode VARCHAR2(12),
  limitpercentagevalue NUMBER
);

CREATE TABLE globalsm.sism_stand_mtf_settinglimit (
  firmnumber VARCHAR2(4), segmentcode VARCHAR2(2), processflag NUMBER(1), exchangesegmentcode VARCHAR2(10), isincode VARCHAR2(12),
  limitpercentagevalue NUMBER
);

CREATE TABLE globalmx.sebi_ekyceligiblerepledgevalue (
  firmnumber VARCHAR2(4), accountnumber VARCHAR2(16), exchangesegmentcode VARCHAR2(10), productcode VARCHAR2(6),
  class2code VARCHAR2(10), isincode VARCHAR2(12), eligiblerepledgevalue NUMBER
);

CREATE TABLE globalsm.offm_credit_info (
  firmnumber VARCHAR2(4), exchangesegmentcode VARCHAR2(10), funds_sec_flag VARCHAR2(1), positionexchangesegmentcode VARCHAR2(10),
  positionproductcode VARCHAR2(6), positionclass2code VARCHAR2(10), positionisincode VARCHAR2(12)
);

-- SebimtfSqoffposition: the DP holdings, their clients and instruments, and the firms' cash pool margin.
CREATE TABLE tbldp_hold (
  firm_number VARCHAR2(4), branch_cd VARCHAR2(10), login_name VARCHAR2(20), security_cd VARCHAR2(12), settlement VARCHAR2(10),
  instrument_type VARCHAR2(10), symbol VARCHAR2(20), expirydate DATE, strikeprice NUMBER, optiontype VARCHAR2(2), instprice NUMBER,
  multiplier NUMBER, factor NUMBER, userref VARCHAR2(20), qtypool NUMBER, lrid VARCHAR2(20), emrefno VARCHAR2(20),
  product_code NUMBER(4), exchange VARCHAR2(10), dp_book_type VARCHAR2(10)
);

CREATE TABLE tblclient1 (firm_number VARCHAR2(4), branch_cd VARCHAR2(10), login_name VARCHAR2(20), name VARCHAR2(60));

CREATE TABLE tblle (
  firm_number VARCHAR2(4), branch_cd VARCHAR2(10), login_name VARCHAR2(20), auth_branch VARCHAR2(10), family_cd VARCHAR2(10),
  sub_family_cd VARCHAR2(10), dealer_cd VARCHAR2(10), cur_dealer_cd VARCHAR2(10), team_leader_cd VARCHAR2(10), introducer_cd VARCHAR2(10)
);

CREATE TABLE tbl_selectmast (firm_number VARCHAR2(4), sett_name VARCHAR2(10), sett_type VARCHAR2(1), sett_cd VARCHAR2(10), display_name VARCHAR2(60));

CREATE TABLE tblcashpoolmargin (
  firm_number VARCHAR2(4), mgn_date DATE, total_mgnreqd NUMBER, required_neomargin NUMBER, required_neomargintreps NUMBER
);

-- UpdateDirectSebimtfbuytransfer: the MTF order executions, their schemes and trustees, the
-- regulatory rejections and the EBI orders.
CREATE TABLE tomas.tsebimtfmsorder_execution (
  firmnumber VARCHAR2(4), jobnumber NUMBER(12), taxlotseq NUMBER(12), taxlotheader NUMBER(12), taxlotnumber NUMBER(12),
  parent_taxlotrunnumber NUMBER(12), referenceno NUMBER(12), violateseqno NUMBER(4), status NUMBER(2), partclosed NUMBER(1),
  product_type VARCHAR2(1), productcode NUMBER(4), instrumentcode VARCHAR2(12), executiondate DATE, orderqty NUMBER,
  executedqty NUMBER DEFAULT 0, rejectedqty NUMBER DEFAULT 0, remorderqty NUMBER, violateqty NUMBER, openquantity NUMBER,
  executionprice NUMBER, varexecutionprice NUMBER, vardate DATE, sebimaccountcode VARCHAR2(10), sebimuniqueidentifier VARCHAR2(20),
  exchangecode VARCHAR2(10), booktypecode VARCHAR2(10), settlement NUMBER(10), sqexchangecode VARCHAR2(10),
  sqbooktypecode VARCHAR2(10), sqsettlement NUMBER(10), t1booktypecode VARCHAR2(10), t1settlement NUMBER(10),
  t1sqbooktypecode VARCHAR2(10), t1sqsettlement NUMBER(10), portfolio VARCHAR2(10), t1portfolio VARCHAR2(10),
  customercode VARCHAR2(10), clusteraccount VARCHAR2(10), brokercode VARCHAR2(10), amcbooktype VARCHAR2(10),
  sqamcbooktype VARCHAR2(10), clearingbroker VARCHAR2(10), defaultexchcode VARCHAR2(10), defaultbooktype VARCHAR2(10),
  defaultsettlement NUMBER(10), ordersource VARCHAR2(10), fromaccttyp VARCHAR2(10), mtfbranchcode VARCHAR2(10),
  placefile_logdatetime DATE
);

CREATE TABLE tomas.tsebimtfmsscheme (firmnumber VARCHAR2(4), sebimsubaccountcode VARCHAR2(10), productcode NUMBER(4), mtfbranchcode VARCHAR2(10));

CREATE TABLE tomas.tdwconversionmap (
  firmnumber VARCHAR2(4), conversiontype VARCHAR2(30), isactive NUMBER(1), value_db_1 VARCHAR2(10), value_dw VARCHAR2(10)
);

CREATE TABLE tomas.tsys_cp_scheme (
  firmnumber VARCHAR2(4), schemecode VARCHAR2(10), segmentcode VARCHAR2(1), default_cp NUMBER(1), iscurrent NUMBER(1), trustcode NUMBER(6)
);

CREATE TABLE tomas.txvmaturitycharges (
  firmnumber VARCHAR2(4), productcode NUMBER(4), instrumentcode VARCHAR2(12), exchangecode VARCHAR2(10), booktypecode VARCHAR2(10),
  settlement NUMBER(10), sqsettlement NUMBER(10), ss_settlement NUMBER(10), effectivedt DATE
);

CREATE TABLE tomas.tregulatoryrejreq (
  firmnumber VARCHAR2(4), taxlotnumber NUMBER(12), taxlotseq NUMBER(12), parenttaxlotnumber NUMBER(12), referenceno NUMBER(12),
  executionqty NUMBER, openquantity NUMBER, productcode NUMBER(4), instrumentcode VARCHAR2(12), sebimaccountcode VARCHAR2(10),
  sebimuniqueidentifier VARCHAR2(20), exchangecode VARCHAR2(10), booktypecode VARCHAR2(10), settlement NUMBER(10),
  sqexchangecode VARCHAR2(10), sqbooktypecode VARCHAR2(10), sqsettlement NUMBER(10), t1booktypecode VARCHAR2(10),
  t1settlement NUMBER(10), t1portfolio VARCHAR2(10), customercode VARCHAR2(10), clusteraccount VARCHAR2(10),
  clearingbroker VARCHAR2(10), defaultexchcode VARCHAR2(10), defaultbooktype VARCHAR2(10), defaultsettlement NUMBER(10),
  amcbooktype VARCHAR2(10), executiondate DATE, varexecutionprice NUMBER, vardate DATE, placefile_logdatetime DATE,
  mtfbranchcode VARCHAR2(10), fromaccttyp VARCHAR2(10), marginviolateflag NUMBER(1), remarks VARCHAR2(100)
);

CREATE TABLE tomas.tebi_order (
  firmnumber VARCHAR2(4), companycode VARCHAR2(4), referenceno NUMBER(16), jobnumber NUMBER(12), eventreference NUMBER(16),
  eventreference_actual NUMBER(12), event_nature VARCHAR2(3), process_status_event NUMBER(2), boexchangecode VARCHAR2(10),
  bobooktypecode VARCHAR2(10), bosettlement NUMBER(10), clusteraccount VARCHAR2(10), scheme VARCHAR2(10), taxlotquantity NUMBER,
  tradecommission NUMBER, consideration NUMBER, portfolio VARCHAR2(10), holder VARCHAR2(10), trustee NUMBER(6), venavvalue NUMBER,
  sqexchangecode VARCHAR2(10), sqbooktypecode VARCHAR2(10), sqsettlement NUMBER(10), productcode NUMBER(4),
  instrumentcode VARCHAR2(12), instructiontimestamp DATE, product_type VARCHAR2(1), orderstatus VARCHAR2(1),
  eventdateandtime DATE, remark VARCHAR2(30), processstatus NUMBER(2), authorizedstatus VARCHAR2(1)
);

-- The login schema's synonyms of the two tables that the SQL also names without their schema.
CREATE VIEW tregulatoryrejreq AS SELECT * FROM tomas.tregulatoryrejreq;

CREATE VIEW tebi_order AS SELECT * FROM tomas.tebi_order;

-- UpdateSebimtfotpPledge: the pledge action number (one row, read as seq_no) and the OTP pledge
-- confirmations; apperrorhandle records an application error that a PL/SQL block catches.
CREATE TABLE vision.sebimtfpledge_action_seq (seq_no NUMBER(12));

CREATE TABLE vision.sebimtfotppledge (
  firm_number VARCHAR2(4), sebimtfpostpledgeid NUMBER(12), book_type NUMBER(4), isin VARCHAR2(12), beneficiaryid VARCHAR2(20),
  haircut_type VARCHAR2(10), folio_no NUMBER(10), pro_pagent_id VARCHAR2(20), pledge_execution_date DATE,
  pledge_entry_date DATE, pledge_amt NUMBER, sta_message VARCHAR2(200), sta_blocking_reasoncode VARCHAR2(20),
  plg_message VARCHAR2(200), aggr_num VARCHAR2(20), remarks VARCHAR2(200), pledge_entry_by VARCHAR2(20),
  valid_till_date DATE, entry_done_at VARCHAR2(30), entry_by VARCHAR2(20), entry_mid VARCHAR2(30)
);

CREATE TABLE apperrorlog (errormessage VARCHAR2(4000), errorvalue VARCHAR2(4000), errordate DATE);

CREATE OR REPLACE PROCEDURE apperrorhandle(tcErrormessage VARCHAR2, tcErrorvalue VARCHAR2)
IS
BEGIN
  INSERT INTO apperrorlog (errormessage, errorvalue, errordate) VALUES (tcErrormessage, tcErrorvalue, SYSDATE);
END;
/

-- SebimtfOtpSquareoffposition: MTF trades and pledges, the clients (client1 above), the square-off
-- estimates, the participants' process status, the custodians and the opening positions.
CREATE TABLE mtf_transaction (
  pro_cli_oid VARCHAR2(1), cl_code VARCHAR2(10), scrip_cd VARCHAR2(12), series VARCHAR2(2), isin VARCHAR2(12),
  settlement_type VARCHAR2(2), trade_date DATE, sell_buy NUMBER(1), qty NUMBER
);

CREATE TABLE mtf_pledge_transaction (
  pro_cli_oid VARCHAR2(1), cl_code VARCHAR2(10), scrip_cd VARCHAR2(12), series VARCHAR2(2), isin VARCHAR2(12),
  settlement_type VARCHAR2(2), pledge_date DATE, sell_buy NUMBER(1), qty NUMBER
);

CREATE TABLE fcpcommodityestimatesqoffsummary (
  clicode_mtf VARCHAR2(10), settlement_type_mtf VARCHAR2(2), trade_date DATE, scrip_cd VARCHAR2(12), series VARCHAR2(2),
  isin VARCHAR2(12), position1 NUMBER, position5 NUMBER
);

CREATE TABLE fcpcommodityestimatesummary (
  clicode_mtf VARCHAR2(10), settlement_type_mtf VARCHAR2(2), scrip_cd VARCHAR2(12), series VARCHAR2(2), isin VARCHAR2(12),
  position1 NUMBER, position2 NUMBER
);

CREATE TABLE ism_participantprocessstatus1 (branch_code VARCHAR2(10), processed_flag VARCHAR2(1), pro_cli VARCHAR2(1), risk_process VARCHAR2(1));

CREATE TABLE vw_ism_custodiansetting (custodian_clicode VARCHAR2(10), custodian_status VARCHAR2(1));

CREATE TABLE mtf_opening_position (
  cl_code VARCHAR2(10), scrip_cd VARCHAR2(12), series VARCHAR2(2), isin VARCHAR2(12), settlement_type VARCHAR2(2),
  opening_qty NUMBER, firm_number VARCHAR2(4)
);

-- SebimtfOtpTradeSquareoffsave: the square-off orders sent, acknowledged with an internal order number.
CREATE TABLE speed_os_entry_log (
  lh_id VARCHAR2(20), clm_mtf_slot_id VARCHAR2(4), lh_source VARCHAR2(10), lh_status VARCHAR2(10), lh_errcode NUMBER(6),
  lh_order VARCHAR2(20), lh_orderno NUMBER(12)
);

CREATE SEQUENCE c1trans.internal_seq_no_s START WITH 1000;

-- SebiMtfOtpSqoffjv: the firm's settings of a plan (its depository account in accountoptions) and
-- the security accounts they name.
CREATE TABLE firmsettings (firmnumber VARCHAR2(4), financialyear VARCHAR2(9), plancode NUMBER(4), accountoptions VARCHAR2(60));

CREATE TABLE security_acc (account_no VARCHAR2(20), account_id NUMBER(10));

-- Malphodoexport: the export files already made.
CREATE TABLE destinationtable (filepath VARCHAR2(260));

-- SebimtfOtpTradeSquareoff: the trades to square off (tratrade; seslemek.sqatradetotal for firm
-- 0000), the market companies and their settlement, and the firm's masters (account is with
-- getClientlisttable's tables).
CREATE TABLE tratrade (
  squareoffuniqueid VARCHAR2(20), baseisin VARCHAR2(12), firmnumber VARCHAR2(4), firmnumberwlp VARCHAR2(4),
  marketcompanynumber VARCHAR2(10), brokersettlementdate DATE, accountnumber VARCHAR2(20), settlementcode VARCHAR2(10),
  privatebroker VARCHAR2(10), dealercode VARCHAR2(10), squareoffnetamountcs NUMBER, squareoffdealerpricecs NUMBER,
  squareoffdealeraccruedate VARCHAR2(6), transactiondate DATE, branchcode VARCHAR2(10), isin VARCHAR2(12), juharibp NUMBER(1),
  cost NUMBER, juhar VARCHAR2(10)
);

CREATE TABLE seslemek.sqatradetotal (
  squareoffuniqueid VARCHAR2(20), baseisin VARCHAR2(12), firmnumber VARCHAR2(4), firmnumberwlp VARCHAR2(4),
  marketcompanynumber VARCHAR2(10), brokersettlementdate DATE, accountnumber VARCHAR2(20), settlementcode VARCHAR2(10),
  privatebroker VARCHAR2(10), branchcode VARCHAR2(10), dealercode VARCHAR2(10), dealerprice NUMBER, netamount NUMBER,
  dealeraccruedate VARCHAR2(6), transactiondate DATE, isin VARCHAR2(12)
);

CREATE TABLE sysparam (paramname VARCHAR2(30), paramvalue VARCHAR2(60));

CREATE TABLE tramarketcompany (
  marketcompanynumber VARCHAR2(10), marketcompany VARCHAR2(10), marketcode VARCHAR2(10), mstmarketkey VARCHAR2(10),
  settlementdate DATE, settlementtype NUMBER(1)
);

CREATE TABLE mstfirm (firmnumber VARCHAR2(4));

CREATE TABLE mstdealer (firmnumber VARCHAR2(4), dealercode VARCHAR2(10), branchcode VARCHAR2(10), uetsdealer VARCHAR2(10), display NUMBER(1));

CREATE TABLE mstmarket (exchangecode VARCHAR2(10), mstfirmkey VARCHAR2(10), mstmarketkey VARCHAR2(10), settlementtype VARCHAR2(10));

CREATE TABLE mstsecurities (isin VARCHAR2(12), symbolcode VARCHAR2(20), reissuerformerisin VARCHAR2(12), marketcode VARCHAR2(10));

CREATE TABLE mstbranch (branchcode VARCHAR2(10));

CREATE TABLE mstftaccount (firmnumberweb VARCHAR2(4), accountnumberweb VARCHAR2(20), status VARCHAR2(1), maxirel NUMBER(1));

CREATE TABLE mstibtstate (firmkey VARCHAR2(10), mstmarketkey VARCHAR2(10), ibtaccnumber VARCHAR2(20), state VARCHAR2(1), status VARCHAR2(1));

CREATE TABLE tramkdaccounttransfer (mstmarketkey_ VARCHAR2(10), marketcompanynumber VARCHAR2(10), ksd VARCHAR2(20));

-- Days from the first date to the second.
CREATE OR REPLACE FUNCTION days_between(d1 DATE, d2 DATE) RETURN NUMBER
IS
BEGIN
  RETURN d2 - d1;
END;
/

-- The net amount of a trade: its sign times its absolute amount.
CREATE OR REPLACE FUNCTION filternetamount(nominalprice NUMBER, price NUMBER, amountsign NUMBER, amount NUMBER) RETURN NUMBER
IS
BEGIN
  RETURN amountsign * amount;
END;
/
