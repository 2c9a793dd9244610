-- Sebimtfdetails: the square-off audit, the uploads of MTF files and the document numbers of
-- square-off vouchers.
CREATE TABLE firm (
  firmnumber  VARCHAR2(4)
);

CREATE TABLE override (
  dpid               VARCHAR2(20),
  keyfield           VARCHAR2(20),
  keyfield1          VARCHAR2(60),
  keyfield2          VARCHAR2(20),
  productcode        VARCHAR2(30),
  sqlprocess         VARCHAR2(10),
  transactiondate    DATE,
  transactionnumber  VARCHAR2(20),
  type               VARCHAR2(10)
);

-- One row for each MTF file sent to the file server.
CREATE TABLE mtfsebidetails (
  firmid          VARCHAR2(10),
  finyear         VARCHAR2(9),
  exchcm          VARCHAR2(4),
  booktype        VARCHAR2(15),
  booktypecode    VARCHAR2(2),
  settno          NUMBER(10),
  filename        VARCHAR2(100),
  sebifoldername  VARCHAR2(100)
);

CREATE OR REPLACE PROCEDURE updatemtfsebidetails (
  pc_firmid_in          VARCHAR2,
  pc_finyear_in         VARCHAR2,
  pc_exchcm_in          VARCHAR2,
  pc_booktype_in        VARCHAR2,
  pc_booktypecode_in    VARCHAR2,
  pc_settno_in          NUMBER,
  pc_filename_in        VARCHAR2,
  pc_sebifoldername_in  VARCHAR2
)
IS
BEGIN
  INSERT INTO mtfsebidetails (firmid, finyear, exchcm, booktype, booktypecode, settno, filename, sebifoldername)
  VALUES (pc_firmid_in, pc_finyear_in, pc_exchcm_in, pc_booktype_in, pc_booktypecode_in, pc_settno_in, pc_filename_in, pc_sebifoldername_in);
END;
/

CREATE TABLE imtf_documentnumber (
  seg_number       VARCHAR2(4),
  fin_year         VARCHAR2(9),
  scheme_code      VARCHAR2(10),
  scheme_year      VARCHAR2(10),
  fm_serialnumber  NUMBER(10),
  to_serialnumber  NUMBER(10)
);

-- SebimtfBonusrefresh: the funds' scheme details and the report titles of their summary.
CREATE TABLE sebimdetails (
  productcode NUMBER(4), firmnumber VARCHAR2(4), schemetype VARCHAR2(10), undertakingno VARCHAR2(10),
  sebimname VARCHAR2(10), sebimcmtitle VARCHAR2(20), sebimcmperiodtitle VARCHAR2(12), bonusamount NUMBER,
  allocationbonus NUMBER, pcdbonus NUMBER, transferbonus NUMBER, switchingbonus NUMBER, totalbonusbuytlamount NUMBER,
  totalbuytlamount NUMBER, totalsellstlamount NUMBER, sebimpurchasebonus NUMBER, sebimsalesbonus NUMBER,
  sebimtransferbonus NUMBER, buy_investamount NUMBER, sell_investamount NUMBER, redemption_tlamount NUMBER,
  tlamount NUMBER, unittransfer NUMBER, unittransferto NUMBER, unittransferfrom NUMBER,
  newschemeclearingreturnreport VARCHAR2(20), switchdate VARCHAR2(8), sebimasset VARCHAR2(10),
  sebimsubasset VARCHAR2(10), sebimcode VARCHAR2(10), schemebasetype VARCHAR2(10), investmentstyle VARCHAR2(10),
  exchangemarkettype VARCHAR2(10)
);

CREATE TABLE fundunion (firmnumber VARCHAR2(4), undertakingno VARCHAR2(10), firmname VARCHAR2(60));

CREATE TABLE systemparameter (
  firmnumber VARCHAR2(4), parameterdatabegda DATE, parameterdateendda VARCHAR2(8), parametervalue VARCHAR2(20),
  parametercode VARCHAR2(20), parametergroupcode VARCHAR2(20)
);

CREATE TABLE masterassetmanagementdetail (
  firmnumber VARCHAR2(4), assetmanagementdetailcode VARCHAR2(20), assetmanagementreportcode VARCHAR2(20),
  periodreportcode VARCHAR2(20), parameterdateendda DATE
);

CREATE TABLE assetmanagementdetail (firmnumber VARCHAR2(4), assetmanagementdetailcode VARCHAR2(20), assetmanagementdetailtitle VARCHAR2(60));

CREATE TABLE assetreport (firmnumber VARCHAR2(4), assetreportcode VARCHAR2(20));

CREATE TABLE assetreportperiod (firmnumber VARCHAR2(4), assetperiodreportcode VARCHAR2(20), periodreportcode VARCHAR2(20));

CREATE TABLE periodreport (firmnumber VARCHAR2(4), periodreportcode VARCHAR2(20), reportcode VARCHAR2(20), reporttitle VARCHAR2(60));

CREATE TABLE assetmanagementreport (
  firmnumber VARCHAR2(4), periodreportcode VARCHAR2(20), assetmanagementreportcode VARCHAR2(20),
  assetmanagementreporttitle VARCHAR2(60), branchcode VARCHAR2(10)
);

CREATE TABLE branchcode (firmnumber VARCHAR2(4), branchcode VARCHAR2(10), assetmanagementreportcode VARCHAR2(20));

CREATE TABLE titleundertaking (firmnumber VARCHAR2(4), undertakingno VARCHAR2(10), undertakingcode VARCHAR2(10));

CREATE TABLE nameundertaking (firmnumber VARCHAR2(4), undertakingcode VARCHAR2(10), undertakingname VARCHAR2(60));

CREATE TABLE titleasset (assetno VARCHAR2(10), assetcode VARCHAR2(10));

CREATE TABLE titlesebimsubasset (firmnumber VARCHAR2(4), sebimsubasset VARCHAR2(10), sebimsubassetcode VARCHAR2(10));

-- A fund's name in the report's letters; the names are stored in them already.
CREATE OR REPLACE FUNCTION fk_convert_to_turkish(v VARCHAR2) RETURN VARCHAR2
IS
BEGIN
  RETURN v;
END;
/

-- SebimtfBonussave: the securities of a product, the beneficiary accounts and the staged bonus lines.
CREATE TABLE ins_right (
  ins_nsdldbid VARCHAR2(20), ins_isin VARCHAR2(12), ins_setttypecode VARCHAR2(10), ins_ntrfercode NUMBER(4),
  ins_confirm CHAR(1), ins_companycode VARCHAR2(10)
);

CREATE TABLE ben_acct_mast (
  aba_dpid VARCHAR2(10), aba_cltid VARCHAR2(10), aba_beneacctype VARCHAR2(10), aba_product NUMBER(4), aba_companycode VARCHAR2(10)
);

CREATE TABLE ldc.sebimtf_temp_bonus (
  ina_marketidentifiertypeseccode VARCHAR2(12), ina_marketidentifiertypeclient VARCHAR2(10), ina_settlementdate VARCHAR2(12),
  inn_qty NUMBER, ina_qty NUMBER, ina_isin VARCHAR2(12), ina_targetcode NUMBER(4), ina_closebalqty NUMBER
);

-- Sebimtfdigitalclifilter: the MTF client reports, their clients and mails, and the bounced payments.
CREATE TABLE mtfclientreport_details (
  firmnumber VARCHAR2(4), clientcode VARCHAR2(10), luinvoice_no VARCHAR2(20), emailid VARCHAR2(60), bounce VARCHAR2(10),
  createdate DATE, ifoliono VARCHAR2(20), ifoliobal NUMBER, ifoliovaltn NUMBER, dpfoliono VARCHAR2(20), dpfoliobal NUMBER,
  dpfoliovaltn NUMBER, fxfoliono VARCHAR2(20), fxfoliobal NUMBER, fxfoliovaltn NUMBER, invno VARCHAR2(20), invdate VARCHAR2(10),
  schemecode VARCHAR2(10), schemedesc VARCHAR2(60), frequency103 VARCHAR2(10), contractnumber VARCHAR2(20),
  branch_code VARCHAR2(10), bouncescodeno VARCHAR2(10), isnfo VARCHAR2(10), returnrec VARCHAR2(10), ladder VARCHAR2(10),
  return_chqamt NUMBER, production NUMBER(2), amccode VARCHAR2(10), transact_mode VARCHAR2(10), uploadcode VARCHAR2(10),
  familycode VARCHAR2(10), subfamilycode VARCHAR2(10), dealercode VARCHAR2(10), curdealercode VARCHAR2(10),
  teamleadercode VARCHAR2(10), introducercode VARCHAR2(10), relationshipcode VARCHAR2(10)
);

CREATE TABLE clientmaster (clm_code VARCHAR2(10), clm_name VARCHAR2(60), email VARCHAR2(60), clientdate DATE);

CREATE TABLE prodmstcorp (product_code VARCHAR2(10), product_name VARCHAR2(60));

CREATE TABLE rtausercode (ampsbank_bankcode VARCHAR2(10), ampsbank_name VARCHAR2(60));

CREATE TABLE isettingdet (setupcode VARCHAR2(10), clm_code VARCHAR2(10), setupheadercode VARCHAR2(3));

CREATE TABLE uploadmaster (uploadcode VARCHAR2(10), uploadname VARCHAR2(60));

CREATE TABLE branchmaster (branchcode VARCHAR2(10));

CREATE TABLE branchuserlist (branchcode VARCHAR2(10), firmnumber VARCHAR2(4), userid VARCHAR2(20));

CREATE TABLE emailawbserverlist_details (
  firmnumber VARCHAR2(4), clientcode VARCHAR2(10), documentid NUMBER(2), documentname VARCHAR2(60), reason VARCHAR2(100),
  emailid VARCHAR2(60), reportingdate DATE, reportingtime VARCHAR2(10), dpcode VARCHAR2(10), dpid VARCHAR2(10),
  founduploaded NUMBER(1), transacdate DATE
);

CREATE TABLE bouncedchqdetails_temp (tempclient VARCHAR2(10), bankrefno VARCHAR2(20), firmnumber VARCHAR2(4), transacdate DATE, openflag NUMBER(1));

CREATE TABLE bouncedachdetails_temp (tempclient VARCHAR2(10), paymentref VARCHAR2(20), firmnumber VARCHAR2(4), transacdate DATE, openflag NUMBER(1));

CREATE TABLE bounceresolveddetails (clientcode VARCHAR2(10), firmnumber VARCHAR2(4), transacdate DATE, resolvedflag NUMBER(1));

CREATE TABLE gtempattachpathmstsebi (
  firmnumber VARCHAR2(4), finyear VARCHAR2(9), gcode VARCHAR2(10), cano VARCHAR2(20), docpath_id VARCHAR2(10), transacdate DATE,
  srcname VARCHAR2(100), destname VARCHAR2(100), matchkeyname NUMBER(1), groupid VARCHAR2(200), sessionid VARCHAR2(20),
  scriptlist VARCHAR2(100), ifoliono VARCHAR2(20), invno VARCHAR2(20), invdate VARCHAR2(10), readme NUMBER(1),
  schemecode VARCHAR2(10), email VARCHAR2(60), clm_name VARCHAR2(60), filecount VARCHAR2(1)
);

-- Sebimtfnoneligibleposition: a settlement's dates, the open balances read over the exchange's
-- link (OS_BAL@ABVFETCHBAL.BSEINDIA.CO), and the accounts and securities they belong to.
CREATE TABLE securities.settlement_dates_v (custodian_code VARCHAR2(4), contract_no NUMBER(10), "SYSDATE" DATE);

CREATE TABLE os_bal (
  custodian_code VARCHAR2(4), contract_no NUMBER(10), trd_type CHAR(1), product_code NUMBER(4), security_code VARCHAR2(12),
  user_id VARCHAR2(20), startdate DATE, enddate DATE, sauda_date DATE, securityinfo_posn NUMBER, boktype VARCHAR2(10),
  bargainnumber VARCHAR2(10), tradeno NUMBER, oepattern VARCHAR2(20), debit_credit_flag CHAR(1)
);

CREATE TABLE securities.scrip_prices (security_code VARCHAR2(12));

CREATE TABLE securities.accountinfo (
  user_id VARCHAR2(20), acccategory VARCHAR2(10), custodian_code VARCHAR2(4), subbranch_code VARCHAR2(10), dp_id VARCHAR2(10),
  beneficiaryacno VARCHAR2(20), pan_no VARCHAR2(10), introducer VARCHAR2(10), gst_no VARCHAR2(15), constitution1 VARCHAR2(10),
  constitution2 VARCHAR2(10), branch_cd VARCHAR2(10), party_code VARCHAR2(10), sub_broker VARCHAR2(10), trader VARCHAR2(10),
  curtrader VARCHAR2(10), participant_code VARCHAR2(10), cp_code VARCHAR2(10), rmcode VARCHAR2(10)
);

CREATE TABLE securities.securities (security_code VARCHAR2(12), isin VARCHAR2(12), security_name VARCHAR2(60), custodian_code VARCHAR2(4));

CREATE TABLE securities.account_grp (grp_code VARCHAR2(10), group_name VARCHAR2(60), stock_exchange VARCHAR2(10), sgroup VARCHAR2(10), grp_serial NUMBER(4));

CREATE TABLE securities.sub_broker (shortname VARCHAR2(10), custodian_code VARCHAR2(4), subbranch_code VARCHAR2(10));

CREATE TABLE securities.user_subbranch (subbranch_code VARCHAR2(10), custodian_code VARCHAR2(4), user_id VARCHAR2(20));

-- Sebimtfencrichmentstatus: the SEBI enrichment status of the day's sell and buy services and of
-- the clients.
CREATE TABLE nsesellservices_details (
  firm_number VARCHAR2(4), nsesellservices_transaction DATE, nse_order_ref_no VARCHAR2(20), nse_order_id VARCHAR2(20),
  nse_trade_ref_no VARCHAR2(20), bse_order_no VARCHAR2(20), nse_scheme_reported_status VARCHAR2(10), nsesebi_enchmt_status VARCHAR2(10)
);

CREATE TABLE nsebuyservices_details (
  firm_number VARCHAR2(4), nsebuyservices_transaction DATE, nse_order_ref_no VARCHAR2(20), nse_order_id VARCHAR2(20),
  nse_trade_ref_no VARCHAR2(20), bse_order_no VARCHAR2(20), nse_scheme_reported_status VARCHAR2(10), nsebuy_enchmt_status VARCHAR2(10)
);

CREATE TABLE nseclientmaster_details (
  client_code VARCHAR2(20), firm_number VARCHAR2(4), last_updtae_date DATE, nse_sebi_enc_mtf_status VARCHAR2(10),
  nse_order_ref_no VARCHAR2(20), nse_order_id VARCHAR2(20), nse_trade_ref_no VARCHAR2(20), bse_order_no VARCHAR2(20)
);

CREATE TABLE client_mas (
  firm_number VARCHAR2(4), sub_branch_code VARCHAR2(4), series_code VARCHAR2(4), serial_number VARCHAR2(6),
  check_digit VARCHAR2(1), client_code VARCHAR2(20)
);

-- PayforReversalfinance: the exported vouchers and the series' next cheque/DD number.
CREATE TABLE exportvoucher_temptable (
  cmpcd VARCHAR2(4), pn VARCHAR2(20), pn_seriestag VARCHAR2(10), voucherdate DATE, exchangecode VARCHAR2(10),
  xml_broker_code VARCHAR2(20), xml_payin_code VARCHAR2(20), xml_table_code VARCHAR2(20), vouchernumber VARCHAR2(20),
  xml_voucher_number VARCHAR2(20), sebi VARCHAR2(20), xml_security_code VARCHAR2(20), sebi_code VARCHAR2(20),
  isin VARCHAR2(12), xml_isin VARCHAR2(12), quantity NUMBER, xml_quantity NUMBER, obligationset VARCHAR2(20), amount NUMBER,
  clientcode3 VARCHAR2(20), xml_client_code3 VARCHAR2(20), cmncode VARCHAR2(20), xml_client_code VARCHAR2(20),
  xml_debitamount NUMBER, xml_credit_amount NUMBER, narration1 VARCHAR2(200), narration2 VARCHAR2(200),
  narration3 VARCHAR2(200), narration4 VARCHAR2(200), col_paytoid_companypanno VARCHAR2(20),
  col_bypaytoid_companypanno VARCHAR2(20), col_invgrouplink VARCHAR2(10), transaction_type VARCHAR2(200),
  internalreferencenumber VARCHAR2(200)
);

CREATE TABLE finserial (
  fir_cmn_firmnumber VARCHAR2(4), fse_senum_seriescode VARCHAR2(10), fse_fcy_code NUMBER(4), finserial_tag_code VARCHAR2(10),
  cqdd_no NUMBER(10)
);

-- Sebimtfbenmistmatchposition: demat and remat moves, the UCC holders and their branches.
CREATE TABLE emdmtable (
  emdm_firmnumber VARCHAR2(4), emdm_dtmdemat DATE, emdm_holderid NUMBER(12), emdm_dmatamt NUMBER, emdm_rematamt NUMBER,
  emdm_branchcode VARCHAR2(10), emdm_demattrasec VARCHAR2(20), emdm_rematrasec VARCHAR2(20), emdm_demattype CHAR(1),
  idfirm VARCHAR2(4), inclintypofcnt VARCHAR2(10), ic_first_name VARCHAR2(30), ic_vch_middle VARCHAR2(30),
  ic_last_name VARCHAR2(30), id_type_family VARCHAR2(10), idclient VARCHAR2(20)
);

CREATE TABLE ucc_holder (
  uh_firmnumber VARCHAR2(4), uh_head_unq_no VARCHAR2(12), uh_subbroker VARCHAR2(10), uh_name VARCHAR2(60),
  uh_type VARCHAR2(10), uh_changedate DATE, uh_idtype VARCHAR2(10), uh_idnumber VARCHAR2(20)
);

CREATE TABLE ucc_branchmaster (uh_firmnumber VARCHAR2(4), uh_branchname VARCHAR2(60), uh_branchcode VARCHAR2(10));

-- n blanks, as the holder's names are joined with.
CREATE OR REPLACE FUNCTION space(n NUMBER) RETURN VARCHAR2
IS
BEGIN
  RETURN RPAD(' ', n);
END;
/

-- getClientlisttable: the clients, their accounts, holders, transactions and bounces.
CREATE TABLE data (
  banknumber VARCHAR2(4), clientcode VARCHAR2(10), pan VARCHAR2(10), account_type VARCHAR2(10), branch_city VARCHAR2(10),
  branchcode VARCHAR2(10), family_id VARCHAR2(10), sub_brokerid VARCHAR2(10), dealer_code VARCHAR2(10),
  dealer_code2 VARCHAR2(10), cur_dealer_code VARCHAR2(10), teamleaderid VARCHAR2(10), introducerid VARCHAR2(10),
  relationshipid VARCHAR2(10)
);

CREATE TABLE account (
  banknumber VARCHAR2(4), clientcode VARCHAR2(10), clientname VARCHAR2(60), extra_col3 VARCHAR2(60),
  extra_col18 VARCHAR2(60), pan VARCHAR2(10), firmnumberweb VARCHAR2(4), accountnumber VARCHAR2(20),
  customercode VARCHAR2(20), mobileno VARCHAR2(20), closed VARCHAR2(1)
);

CREATE TABLE account_type_master (account_type VARCHAR2(10), ac_type CHAR(1));

CREATE TABLE city_master (city_code VARCHAR2(10));

CREATE TABLE dependents_details (dependent_pan VARCHAR2(10), first_holder_pan VARCHAR2(10));

CREATE TABLE joint_holder_details (pan VARCHAR2(10), first_holder_pan VARCHAR2(10), ho_code VARCHAR2(10), firmnumber VARCHAR2(4));

CREATE TABLE user_branches (branchcode VARCHAR2(10), userid VARCHAR2(20));

CREATE TABLE transaction_details (
  banknumber VARCHAR2(4), clientcode VARCHAR2(10), pan VARCHAR2(10), branchcode VARCHAR2(10), financialyear NUMBER(4), units NUMBER
);

CREATE TABLE sip_details (
  banknumber VARCHAR2(4), clientcode VARCHAR2(10), pan VARCHAR2(10), branchcode VARCHAR2(10), financialyear NUMBER(4), units NUMBER
);

CREATE TABLE doc_maintain (cmbccode VARCHAR2(4), contact_bounced VARCHAR2(10), contact_bounce_type VARCHAR2(10), doc_date VARCHAR2(10));

CREATE TABLE onlineauthorisationdetails (clientcode VARCHAR2(10), firmnumber VARCHAR2(4), responsestatus VARCHAR2(20), createddate VARCHAR2(10));

CREATE TABLE tmpresult (banknumber VARCHAR2(4), clientcode VARCHAR2(10), pan VARCHAR2(10), next_purchasedate VARCHAR2(10));
