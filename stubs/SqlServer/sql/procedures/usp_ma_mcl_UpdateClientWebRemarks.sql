-- Stand-in for the database procedure: sets the remarks the client sees (client web access) on a checklist
-- entry.
-- @p_mcl_ID int
-- @p_mcl_client_web_remarks varchar
UPDATE Matter_Check_List SET mcl_client_web_remarks = @p_mcl_client_web_remarks WHERE mcl_ID = @p_mcl_ID;
