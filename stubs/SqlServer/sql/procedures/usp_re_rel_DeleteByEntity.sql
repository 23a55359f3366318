-- Stand-in for the database procedure: removes entity p_rel_client_no from the contacts of resource p_rel_res_no.
-- @p_rel_client_no varchar
-- @p_rel_res_no varchar
-- @p_rel_act_user varchar
DELETE FROM ResList WHERE rel_client_no = @p_rel_client_no AND rel_res_no = @p_rel_res_no;
