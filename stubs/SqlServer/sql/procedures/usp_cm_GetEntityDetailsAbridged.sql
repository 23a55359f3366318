-- Stand-in for the database procedure: the short form of an entity: ids, names, type, phones, email and mailing
-- address.
-- @p_cm_client_no varchar
SELECT cm_client_no, cm_ID, cm_file_no, cm_type, cm_init_name, cm_sname, cm_name, cm_salutatn, cm_bus_phone, cm_mobile_phone,
  cm_email_address, cm_mstreet_name1, cm_mstreet_name2, cm_msuburb, cm_mstate, cm_mpost_code, cm_mcountry, cm_alert_flag, cm_act_date
FROM Client WHERE cm_client_no = @p_cm_client_no;
