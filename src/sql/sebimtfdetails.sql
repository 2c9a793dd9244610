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
