-- Stand-in for the database function: the name of whoever referred a matter (p_refer_by, an entity or a resource
-- number; itself when neither). p_refer_type and p_short do not change it.
-- @p_refer_type varchar
-- @p_refer_by varchar
-- @p_short varchar
SELECT coalesce((SELECT cm_name FROM Client WHERE cm_client_no = @p_refer_by), (SELECT re_descript FROM Resources WHERE re_res_no = @p_refer_by), @p_refer_by)
