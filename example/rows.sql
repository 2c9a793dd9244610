-- Rows for the example: two customers of firm 0001 with normal stocks to transfer.
DELETE FROM vsebimgu;
DELETE FROM cust_rel;
INSERT INTO cust_rel (sendorg_id, cust_code) VALUES ('0001', 'C001');
INSERT INTO cust_rel (sendorg_id, cust_code) VALUES ('0001', 'C002');
INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product)
  VALUES ('2', 1, 'INE001A01036', 'C001', '2026/12/01', '1', '0', '0', '0', '0', 100, 'S', '0', '1', '0', '0001', '0', '1');
INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product)
  VALUES ('2', 2, 'INE002A01018', 'C002', '2026/12/02', '1', '0', '0', '0', '0', 250, 'I', '4', '1', '0', '0001', '0', '1');
COMMIT;
