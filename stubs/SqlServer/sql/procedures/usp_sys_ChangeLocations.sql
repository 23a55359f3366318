-- Stand-in for the database procedure: the locations a user can change to: each location that resources are at
-- (Resources.re_location), with the number of resources there, and current 'Y' for that of w_login_user.
-- @w_login_user varchar
SELECT re_location AS location, count(*) AS resources,
  CASE WHEN re_location = (SELECT re_location FROM Resources WHERE re_res_no = @w_login_user) THEN 'Y' ELSE 'N' END AS current
FROM Resources WHERE ifnull(re_location, '') <> '' GROUP BY re_location ORDER BY re_location;
