-- Stand-in for the database procedure: the NZ resident (p_nz_residents) or non-resident withholding tax certificates
-- (original format) of the current financial year (from the year's first day, parameter 00-YBD): one per trust
-- investment with interest received (history type 'IR') or tax withheld ('RW'), an investor being resident when the
-- tax country of the matter's client is empty, 'NZ' or 'NZL'; then the header (the firm from parameter 00-NZWT: its
-- entity in Par_Acct1, the form version in par_details_1). Tax withheld is negative.
-- @p_nz_residents bit
CREATE TEMP TABLE IF NOT EXISTS wt_certificates (cmi_matter int, cmi_min int, client varchar, gross decimal, withheld decimal);
DELETE FROM temp.wt_certificates;
INSERT INTO temp.wt_certificates
SELECT h.cmih_matter, h.cmih_min, m.cma_client,
  sum(CASE WHEN h.cmih_tr_type = 'IR' THEN h.cmih_amount ELSE 0 END), sum(CASE WHEN h.cmih_tr_type = 'RW' THEN abs(h.cmih_amount) ELSE 0 END)
FROM Investment_History h JOIN Matter m ON m.cma_matter = h.cmih_matter JOIN Client c ON c.cm_client_no = m.cma_client
WHERE h.cmih_tr_type IN ('IR', 'RW') AND ifnull(h.cmih_flag, '') <> 'X'
  AND h.cmih_date >= ifnull((SELECT Par_Date FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'), '')
  AND (ifnull(c.cm_tax_country, '') IN ('', 'NZ', 'NZL')) = (@p_nz_residents = 1)
GROUP BY h.cmih_matter, h.cmih_min, m.cma_client;
SELECT w.cmi_matter AS Acct_Nbr, CAST(c.cm_tax_file_no AS int) AS Clt_IRD_Nbr, c.cm_dob1 AS DOB, w.gross AS Gross_RWI_Paid,
  trim(ifnull(c.cm_rstreet_name1, '') || ' ' || ifnull(c.cm_rstreet_name2, '')) AS Payee_Address_1, ifnull(c.cm_rsuburb, '') AS Payee_Address_2,
  trim(ifnull(c.cm_rstate, '') || ' ' || ifnull(c.cm_rpost_code, '')) AS Payee_Address_3, ifnull(c.cm_rcountry, '') AS Payee_Address_4, ifnull(c.cm_tax_country, '') AS Payee_Country_Code,
  ifnull(c.cm_name, '') AS Payee_Name, -w.withheld AS RWT_Withheld,
  strftime('%Y%m', date((SELECT Par_Date FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'), '+1 year', '-1 day')) AS Return_Period,
  c.cm_client_no
FROM temp.wt_certificates w JOIN Client c ON c.cm_client_no = w.client ORDER BY w.cmi_matter, w.cmi_min;
SELECT (SELECT count(*) FROM temp.wt_certificates) AS Certificate_Count, ifnull(p.par_details_1, '') AS Form_Version,
  ifnull(f.cm_rstreet_name1, '') AS Payer_Address_1, trim(ifnull(f.cm_rsuburb, '') || ' ' || ifnull(f.cm_rpost_code, '')) AS Payer_Address_2,
  ifnull(f.cm_name, '') AS Payer_Name, CAST(f.cm_tax_file_no AS int) AS User_IRD_Nbr, f.cm_client_no
FROM (SELECT 1) LEFT JOIN Parameters p ON p.Par_Type = '00' AND p.Par_Code = 'NZWT' LEFT JOIN Client f ON f.cm_client_no = p.Par_Acct1;
