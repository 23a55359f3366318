-- Stand-in for the database procedure: the NZ investment income withholding certificates (new format) of the
-- residents (p_nz_residents; an investor is resident when the tax country of the matter's client is empty, 'NZ' or
-- 'NZL') or non-residents: one per trust investment with interest received (history type 'IR') or tax withheld ('RW')
-- from p_date_from to p_date_to, then the header (the firm from parameter 00-NZWT, "Trust Investment Options": its
-- entity in Par_Acct1, the form version in par_details_1; p_contact, the totals and the count).
-- @p_nz_residents bit
-- @p_contact varchar
-- @p_original bit
-- @p_date_from datetime
-- @p_date_to datetime
CREATE TEMP TABLE IF NOT EXISTS wt_certificates (cmi_matter int, cmi_min int, client varchar, gross decimal, withheld decimal);
DELETE FROM temp.wt_certificates;
INSERT INTO temp.wt_certificates
SELECT h.cmih_matter, h.cmih_min, m.cma_client,
  sum(CASE WHEN h.cmih_tr_type = 'IR' THEN h.cmih_amount ELSE 0 END), sum(CASE WHEN h.cmih_tr_type = 'RW' THEN abs(h.cmih_amount) ELSE 0 END)
FROM Investment_History h JOIN Matter m ON m.cma_matter = h.cmih_matter JOIN Client c ON c.cm_client_no = m.cma_client
WHERE h.cmih_tr_type IN ('IR', 'RW') AND ifnull(h.cmih_flag, '') <> 'X' AND h.cmih_date BETWEEN @p_date_from AND @p_date_to
  AND (ifnull(c.cm_tax_country, '') IN ('', 'NZ', 'NZL')) = (@p_nz_residents = 1)
GROUP BY h.cmih_matter, h.cmih_min, m.cma_client;
SELECT 'P' AS Parent_Child_Indicator, w.cmi_matter AS Acct_Nbr, ifnull(c.cm_name, '') AS Payee_Name, c.cm_tax_file_no AS Clt_IRD_Nbr,
  strftime('%d%m%Y', c.cm_dob1) AS DOB, trim(ifnull(c.cm_rstreet_name1, '') || ' ' || ifnull(c.cm_rstreet_name2, '')) AS Payee_Address_1, ifnull(c.cm_rsuburb, '') AS Payee_Address_2,
  trim(ifnull(c.cm_rstate, '') || ' ' || ifnull(c.cm_rpost_code, '')) AS Payee_Address_3, ifnull(c.cm_rcountry, '') AS Payee_Address_4, ifnull(c.cm_email_address, '') AS Payee_Email,
  ifnull(c.cm_bus_phone, '') AS Payee_Phone, ifnull(c.cm_tax_country, '') AS Payee_Country_Code, 'N' AS Joint_Account_Indicator, '1' AS Number_Of_Account_Holders,
  printf('%.2f', w.gross) AS Gross_Interest, printf('%.2f', w.withheld) AS IPS_Withheld, printf('%.2f', w.withheld) AS NRT_Withheld,
  CASE WHEN w.gross <> 0 THEN printf('%.2f', 100.0 * w.withheld / w.gross) ELSE '0' END AS IPS_Rate,
  CASE WHEN w.gross <> 0 THEN printf('%.2f', 100.0 * w.withheld / w.gross) ELSE '0' END AS NRT_Rate,
  c.cm_client_no, w.client AS Parent, CAST(w.cmi_matter AS text) AS Matter_No, CAST(w.cmi_min AS text) AS cmi_min
FROM temp.wt_certificates w JOIN Client c ON c.cm_client_no = w.client ORDER BY w.cmi_matter, w.cmi_min;
SELECT 'HDR' AS Header_Record_Indicator, f.cm_tax_file_no AS User_IRD_Nbr, strftime('%Y%m', @p_date_to) AS Return_Period,
  ifnull(@p_contact, '') AS Contact_Name, ifnull(f.cm_bus_phone, '') AS Contact_Information,
  (SELECT ifnull(sum(withheld), 0) FROM temp.wt_certificates) AS Total_WTax, (SELECT ifnull(sum(gross), 0) FROM temp.wt_certificates) AS Total_Gross,
  CASE WHEN @p_original THEN 'O' ELSE 'A' END AS Assessment_Status, ifnull(p.par_details_1, '') AS Form_Version,
  (SELECT count(*) FROM temp.wt_certificates) AS Certificate_Count, f.cm_client_no
FROM (SELECT 1) LEFT JOIN Parameters p ON p.Par_Type = '00' AND p.Par_Code = 'NZWT' LEFT JOIN Client f ON f.cm_client_no = p.Par_Acct1;
