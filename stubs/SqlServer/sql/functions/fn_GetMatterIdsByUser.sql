-- Stand-in for the database function: the ids (ID) of the matters that user UserId sees through client web access
-- (CWA_Resource_Matters: those mapped to the user and those its entity's client access grants).
-- @UserId varchar
SELECT cw_matter AS ID FROM CWA_Resource_Matters WHERE cw_res_no = @UserId
