-- Stand-in for the database procedure: the print data of a billed revenue record (with the client's name and address,
-- the total with GST), marked printed. Error 50000 for a record not yet billed.
-- @p_cr_id int
SELECT 'Revenue record ' || ifnull(@p_cr_id, '') || ' has not been billed.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id AND ifnull(cr_bill_date, '') <> '');
UPDATE Client_Revenue SET cr_bill_printed = 'Y' WHERE cr_id = @p_cr_id;
SELECT r.cr_id, r.cr_client_no, c.cm_name, c.cm_mstreet_name1, c.cm_msuburb, c.cm_mstate, c.cm_mpost_code, r.cr_bill_date,
  r.cr_ybd, r.cr_pno, r.cr_revenue, r.cr_adj_rev, r.cr_bill_amount, r.cr_bill_gst, r.cr_bill_amount + r.cr_bill_gst AS cr_bill_total,
  r.cr_comments
FROM Client_Revenue r LEFT JOIN Client c ON c.cm_client_no = r.cr_client_no WHERE r.cr_id = @p_cr_id;
