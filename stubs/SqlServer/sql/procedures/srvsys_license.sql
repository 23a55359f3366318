-- Stand-in for the database procedure: counts the users logged in (open LoginHistory rows, distinct users) per
-- login system - the Windows client and Outlook, iBench, the Bring-up Workbench, Client Web Access - against the
-- licensed numbers of parameter 00/ORG (Par_Num1, par_details_1, par_details_3, Par_Num2; none without the row) and
-- fails (error 50000) when more users are logged in than licensed.
-- @w_login_user varchar
-- @w_user_count int OUTPUT
-- @w_licensed_count int OUTPUT
-- @w_ibench_user_count int OUTPUT
-- @w_ibench_licensed_count int OUTPUT
-- @w_bringup_web_bench_user_count int OUTPUT
-- @w_bringup_web_bench_licensed_count int OUTPUT
-- @w_client_web_access_user_count int OUTPUT
-- @w_client_web_access_licensed_count int OUTPUT
SELECT (SELECT count(DISTINCT lh_userid) FROM LoginHistory WHERE lh_logout_date IS NULL AND lh_login_system IN ('WIN', 'OUT')) AS "@w_user_count",
  (SELECT count(DISTINCT lh_userid) FROM LoginHistory WHERE lh_logout_date IS NULL AND lh_login_system = 'IBENCH') AS "@w_ibench_user_count",
  (SELECT count(DISTINCT lh_userid) FROM LoginHistory WHERE lh_logout_date IS NULL AND lh_login_system = 'BUPBENCH') AS "@w_bringup_web_bench_user_count",
  (SELECT count(DISTINCT lh_userid) FROM LoginHistory WHERE lh_logout_date IS NULL AND lh_login_system = 'CWA') AS "@w_client_web_access_user_count",
  0 AS "@w_licensed_count", 0 AS "@w_ibench_licensed_count", 0 AS "@w_bringup_web_bench_licensed_count",
  0 AS "@w_client_web_access_licensed_count";
SELECT CAST(ifnull(Par_Num1, 0) AS integer) AS "@w_licensed_count",
  CAST(ifnull(nullif(par_details_1, ''), 0) AS integer) AS "@w_ibench_licensed_count",
  CAST(ifnull(nullif(par_details_3, ''), 0) AS integer) AS "@w_bringup_web_bench_licensed_count",
  CAST(ifnull(Par_Num2, 0) AS integer) AS "@w_client_web_access_licensed_count"
FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'ORG';
SELECT 'More users are logged in than the licence allows (' || @w_user_count || ' of ' || @w_licensed_count || ' users, '
  || @w_ibench_user_count || ' of ' || @w_ibench_licensed_count || ' iBench, ' || @w_bringup_web_bench_user_count || ' of '
  || @w_bringup_web_bench_licensed_count || ' Bring-up Workbench, ' || @w_client_web_access_user_count || ' of '
  || @w_client_web_access_licensed_count || ' Client Web Access users).' AS "@error"
WHERE @w_user_count > @w_licensed_count OR @w_ibench_user_count > @w_ibench_licensed_count
   OR @w_bringup_web_bench_user_count > @w_bringup_web_bench_licensed_count
   OR @w_client_web_access_user_count > @w_client_web_access_licensed_count;
