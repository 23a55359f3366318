-- Stand-in for the database procedure: deletes the outside search methods of package p_package (zsm_code) with
-- their parameters (a package about to be loaded again; p_user_id the user doing it).
-- @p_package varchar
-- @p_user_id varchar
DELETE FROM ZSearch_Parameters WHERE zsp_zsm_ID IN (SELECT zsm_ID FROM ZSearch_Methods WHERE zsm_code = @p_package);
DELETE FROM ZSearch_Methods WHERE zsm_code = @p_package;
