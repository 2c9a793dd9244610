-- Tables read by the session's own lookups (Ldcommon, Ldmasters, LdAddon).
CREATE TABLE setupparameters (
  firmnumber      VARCHAR2(4),
  moduleid        NUMBER(4),
  parametername   VARCHAR2(60),
  parametervalue  VARCHAR2(200)
);

CREATE TABLE exchangeoperation (
  firmnumber         VARCHAR2(4),
  exchangeoperation  VARCHAR2(10),
  stockexchangecode  VARCHAR2(10)
);

CREATE TABLE lockstatus (
  firmnumber    VARCHAR2(4),
  exchangecode  VARCHAR2(10),
  lockdate      DATE
);

CREATE TABLE seriesmaster (
  firmnumber     VARCHAR2(4),
  series         VARCHAR2(10),
  source         VARCHAR2(10),
  orientation    CHAR(1),
  startingmonth  NUMBER(2),
  startingdate   DATE,
  seriescode     VARCHAR2(10),
  seriestype     VARCHAR2(2),
  seriesmonth    NUMBER(2),
  seriesdate     DATE
);

CREATE TABLE settlementmaster (
  firmnumber    VARCHAR2(4),
  exchangecode  VARCHAR2(10),
  booktypecode  VARCHAR2(10),
  settlement    NUMBER(10),
  startdate     DATE,
  enddate       DATE
);

CREATE TABLE acvariant (
  finfirm_cmn_firmnumber     VARCHAR2(4),
  finfirm_finfcy_code        NUMBER(4),
  finserial_senum_seriescode VARCHAR2(10),
  finserial_tag_code         VARCHAR2(10),
  serialnumber               NUMBER(10)
);
