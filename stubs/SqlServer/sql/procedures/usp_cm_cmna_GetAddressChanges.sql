-- Stand-in for the database procedure: the address changes of entity p_cmna_client_no (AddressChanges, kept by
-- gsp_en_cm_Update when a save changes its mailing or street address): each former address with the date and
-- user of the change, newest first.
-- @p_cmna_client_no varchar
SELECT * FROM AddressChanges WHERE cmna_client_no = @p_cmna_client_no ORDER BY cmna_date DESC, cmna_id DESC;
