-- Stand-in for the database procedure: an entity's phone numbers, email addresses and web site with their
-- comments.
-- @p_cl_client_no varchar
SELECT cm_client_no, cm_init_name, cm_bus_phone, cm_bus_phone_comment, cm_dir_phone, cm_dir_phone_comment, cm_prv_phone,
  cm_prv_phone_comment, cm_mobile_phone, cm_mobile_phone_comment, cm_mobile_phone1, cm_mobile_phone1_comment, cm_fax_no,
  cm_fax_no_comment, cm_email_address, cm_email_address_comment, cm_email_address1, cm_email_address1_comment, cm_website,
  cm_website_comment, cm_pref_sms
FROM Client WHERE cm_client_no = @p_cl_client_no;
