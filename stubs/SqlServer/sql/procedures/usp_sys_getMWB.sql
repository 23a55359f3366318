-- Stand-in for the database procedure: the work units of the management workbench with their lock-up (unbilled WIP and
-- disbursements); mine 'Y' marks those the user w_login_user recorded work in.
-- @w_login_user varchar
SELECT mc_work_unit AS work_unit, ifnull(r.re_descript, mc_work_unit) AS descript,
  round(sum(CASE WHEN ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'D' THEN mc_amount ELSE 0 END), 2) AS wip,
  round(sum(CASE WHEN ifnull(mc_bill_flag, '') = '' AND mc_tr_type = 'D' THEN mc_amount ELSE 0 END), 2) AS disbursements,
  max(CASE WHEN mc_person_no = @w_login_user THEN 'Y' ELSE 'N' END) AS mine
FROM Cost_History LEFT JOIN Resources r ON r.re_res_no = mc_work_unit
WHERE ifnull(mc_work_unit, '') <> '' GROUP BY mc_work_unit ORDER BY mc_work_unit;
