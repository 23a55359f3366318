-- Stand-in for the database function: the security class of user p_user, the comma-separated matter security
-- levels (cma_sec_level) it may see: the sec_program of its Security records of type 'S' and of those of its
-- default user (type '1'); '' when it has none.
-- @p_user varchar
SELECT ifnull(group_concat(sec_program, ','), '') FROM (SELECT DISTINCT sec_program FROM Security
  WHERE sec_type = 'S' AND (sec_user_id = @p_user
    OR sec_user_id IN (SELECT sec_program FROM Security WHERE sec_user_id = @p_user AND sec_type = '1'))
  ORDER BY sec_program)
