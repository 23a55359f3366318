-- Stand-in for the database procedure: the print data of the enquiries whose numbers w_list holds
-- (comma-separated), one row each with the enquirer, the descriptions of its codes and its details.
-- @w_list varchar
SELECT nce_enq_no, nce_ins_date, trim(ifnull(nce_title, '') || ' ' || ifnull(nce_first_names, '') || ' ' || ifnull(nce_surname, '')) AS enquirer,
  nce_street_address, nce_suburb, nce_state, nce_post_code, nce_phone_number, nce_mobile_phone_number, nce_email, Type_Desc, Status_Desc,
  Work_Unit_Desc, Referred_By_Desc, Author_Name, w_client_name, nce_details, nce_interview_date, nce_interview_remarks, nce_est_fees
FROM VNew_Client_Enquiry WHERE instr(',' || replace(@w_list, ' ', '') || ',', ',' || nce_enq_no || ',') > 0 ORDER BY nce_enq_no;
