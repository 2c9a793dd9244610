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
