-- mtfshort: MTF short and pay-in details of a trading day, and the collateral they are checked against.
CREATE TABLE settinfo.sebimtfshortdet_array (
  beneaccno        CHAR(16),
  firmnumber       CHAR(4),
  isincode         CHAR(12),
  isinexchg        VARCHAR2(3),
  transdate        DATE,
  transtype        CHAR(2),
  group_aggregate  NUMBER(1),
  routputcount     NUMBER(3)
);

CREATE TABLE settinfo.sebimtfpayindet (
  clientcode       VARCHAR2(10),
  beneaccno        CHAR(16),
  firmnumber       CHAR(4),
  isincode         CHAR(12),
  isinexch         VARCHAR2(3),
  transdate        DATE,
  transtype        CHAR(2),
  dmatshare        NUMBER(15),
  freeshare        NUMBER(15),
  collsecshare     NUMBER(15),
  securitiesvalue  NUMBER(18,2),
  nsecollvalue     NUMBER(18,2),
  bserate          NUMBER(15,2),
  bserateto        NUMBER(15,2)
);

-- Collateral pledged by a client: status 'C' confirmed, 'P' pending.
CREATE TABLE settinfo.mtfcollateral (
  clientcode  VARCHAR2(10),
  firmnumber  CHAR(4),
  isincode    CHAR(12),
  isinexch    VARCHAR2(3),
  pledgedate  DATE,
  qty         NUMBER(15),
  status      CHAR(1)
);

-- Collateral quantity a client holds in an ISIN on an exchange up to a date: confirmed pledges,
-- and pending ones too when in_pending is 1.
CREATE OR REPLACE FUNCTION getmtfcollqty (
  in_clientcode  VARCHAR2,
  in_firmnumber  VARCHAR2,
  in_isincode    VARCHAR2,
  in_isinexch    VARCHAR2,
  in_transdate   DATE,
  in_pending     NUMBER
) RETURN NUMBER
IS
  ln_qty NUMBER;
BEGIN
  SELECT NVL(SUM(qty), 0) INTO ln_qty
    FROM settinfo.mtfcollateral
   WHERE clientcode = in_clientcode
     AND firmnumber = in_firmnumber
     AND isincode = in_isincode
     AND isinexch = in_isinexch
     AND pledgedate <= in_transdate
     AND (status = 'C' OR (in_pending = 1 AND status = 'P'));
  RETURN ln_qty;
END;
/

-- Malphodo: the MTF shortfall gap of each delivery obligation, with the base collateral, pay-out
-- and BSE activity rows it is reported with.
CREATE TABLE mtf_shortfall_gap (
  participantcode         VARCHAR2(10),
  securitycode            VARCHAR2(12),
  settlementid            VARCHAR2(20),
  processid               VARCHAR2(20),
  settlementstatus        VARCHAR2(10),
  cpcode                  VARCHAR2(20),
  ordertype               VARCHAR2(10),
  provisionofsection      VARCHAR2(20),
  scripvalue              NUMBER,
  groupcode               VARCHAR2(10),
  delrecflag              VARCHAR2(2),
  from_date               DATE,
  to_date                 DATE,
  typeofshortfall         VARCHAR2(2),
  quantity                NUMBER,
  shortfallqty            NUMBER,
  shortfallvalue          NUMBER,
  participantstatus       VARCHAR2(10),
  marketpricepershare     NUMBER,
  buysellindicator        VARCHAR2(2),
  errorcode               VARCHAR2(10),
  totalrisktobecolt       NUMBER,
  oblrsk                  NUMBER,
  riskperc                NUMBER,
  transactionprice        NUMBER,
  delevery_oblig_ref_num  VARCHAR2(20)
);

CREATE TABLE base_col_table (
  base_col_participantcode       VARCHAR2(10),
  base_col_security_code         VARCHAR2(12),
  base_col_settlementidentifier  VARCHAR2(20),
  base_col_to_date               DATE,
  base_col_instrumentcategory    VARCHAR2(10),
  base_col_remarks               VARCHAR2(100),
  base_col_fromdate              DATE,
  mit_settlementtype             VARCHAR2(10)
);

CREATE TABLE mc_po_tran (
  transactionobligationrefno  VARCHAR2(20),
  transactiondate             DATE
);

CREATE TABLE mit_bse_activity_allocation (
  mit_security_no              VARCHAR2(12),
  mit_firmnumber               VARCHAR2(10),
  mit_settlement_id            VARCHAR2(20),
  mit_settletout_activitydate  DATE
);

CREATE OR REPLACE FUNCTION round_fun(n NUMBER, d NUMBER) RETURN NUMBER
IS
BEGIN
  RETURN ROUND(n, d);
END;
/

-- The total risk to be collected for an ISIN's shortfall rows.
CREATE OR REPLACE PROCEDURE update_sebimtfporisk(max_poi_isin VARCHAR2, max_poi_var NUMBER)
IS
BEGIN
  UPDATE mtf_shortfall_gap SET totalrisktobecolt = max_poi_var WHERE securitycode = max_poi_isin;
END;
/

-- The shortfall value of each gap row: its shortfall quantity at the market price.
CREATE OR REPLACE PROCEDURE update_mtfshortfallgap
IS
BEGIN
  UPDATE mtf_shortfall_gap SET shortfallvalue = shortfallqty * marketpricepershare;
END;
/
