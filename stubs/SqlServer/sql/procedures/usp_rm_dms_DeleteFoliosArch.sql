-- Stand-in for the database procedure: removes archive action p_fa_id once dealt with.
-- @p_login_user varchar
-- @p_fa_id int
DELETE FROM FoliosArch WHERE fa_id = @p_fa_id;
