-- Stand-in for the database procedure: the top (key) clients of a period: the fees (moi_amounts_1) of the bills
-- dated w_datef to w_datet, credited to each matter's client, or with w_use_credit_control_relation 'Y' to the
-- bill's billing entity (the debtor whose credit is controlled) instead; ranked by those fees (w_valnum 'V') or
-- by the number of matters billed (any other), highest first, at most w_max_records (0: all), with their ids,
-- names, type, phone, e-mail and suburb.
-- @w_datef datetime
-- @w_datet datetime
-- @w_valnum varchar
-- @w_max_records int
-- @w_use_credit_control_relation varchar
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1,
  c.cm_msuburb, t.fees, t.matters
FROM (SELECT CASE WHEN @w_use_credit_control_relation = 'Y' THEN o.moi_billing_entity ELSE m.cma_client END AS entity,
    sum(ifnull(o.moi_amounts_1, 0)) AS fees, count(DISTINCT o.moi_matter) AS matters
  FROM OpenItem o JOIN Matter m ON m.cma_matter = o.moi_matter
  WHERE o.moi_date >= @w_datef AND o.moi_date <= @w_datet GROUP BY 1) t
JOIN Client c ON c.cm_client_no = t.entity
ORDER BY CASE WHEN @w_valnum = 'V' THEN t.fees ELSE t.matters END DESC, t.fees DESC, c.cm_client_no
LIMIT CASE WHEN @w_max_records > 0 THEN @w_max_records ELSE -1 END;
