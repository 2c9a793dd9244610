-- Part of the Oracle stand-in: Oracle's conversion functions that MariaDB 10.11 lacks, loaded by
-- start.sh into the login schema. OracleSql.cs turns TO_DATE(text[, mask]) into ora_to_date with
-- the mask in MariaDB's form; TO_NUMBER is called as written.
CREATE OR REPLACE FUNCTION ora_to_date(tcValue VARCHAR2, tcFormat VARCHAR2) RETURN DATE AS
  ldDate DATE;
BEGIN
  IF tcValue IS NULL THEN
    RETURN NULL;
  END IF;
  -- a value that is a date already arrives as YYYY-MM-DD HH:MI:SS; Oracle passes it through its
  -- default format, which keeps the day
  IF tcValue REGEXP '^[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}' THEN
    RETURN CAST(tcValue AS DATE);
  END IF;
  ldDate := STR_TO_DATE(tcValue, tcFormat);
  IF ldDate IS NULL THEN
    SIGNAL SQLSTATE 'HY000' SET MESSAGE_TEXT = 'ORA-01861: literal does not match format string', MYSQL_ERRNO = 1861;
  END IF;
  RETURN ldDate;
END;
/

CREATE OR REPLACE FUNCTION to_number(tcValue VARCHAR2) RETURN DOUBLE AS
BEGIN
  IF tcValue IS NULL THEN
    RETURN NULL;
  END IF;
  IF NOT tcValue REGEXP '^ *[-+]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eE][-+]?[0-9]+)? *$' THEN
    SIGNAL SQLSTATE 'HY000' SET MESSAGE_TEXT = 'ORA-01722: invalid number', MYSQL_ERRNO = 1722;
  END IF;
  RETURN CAST(tcValue AS DOUBLE);
END;
/
