-- Stand-in for the database procedure: the budget days of the financial year beginning on the day of p_ydate for
-- resource p_res_no: the firm's days (Resource_Days) of each period less the days the resource is unavailable in it
-- (Resource_Unavailability).
-- @p_ydate datetime
-- @p_res_no varchar
SELECT rd_ID, rd_act_date, rd_act_usr, rd_bfwip_pc, rd_bud, rd_days_debtors, rd_days_wip, rd_default_leave,
  rd_default_units, rd_default_wo, rd_first_day_1, rd_first_day_2, rd_first_day_3, rd_first_day_4, rd_first_day_5,
  rd_first_day_6, rd_first_day_7, rd_first_day_8, rd_first_day_9, rd_first_day_10, rd_first_day_11, rd_first_day_12,
  rd_first_day_13, rd_workdone_pc, rd_ybd,
  rd_days_1 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 1), 0) AS rd_days_1,
  rd_days_2 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 2), 0) AS rd_days_2,
  rd_days_3 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 3), 0) AS rd_days_3,
  rd_days_4 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 4), 0) AS rd_days_4,
  rd_days_5 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 5), 0) AS rd_days_5,
  rd_days_6 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 6), 0) AS rd_days_6,
  rd_days_7 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 7), 0) AS rd_days_7,
  rd_days_8 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 8), 0) AS rd_days_8,
  rd_days_9 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 9), 0) AS rd_days_9,
  rd_days_10 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 10), 0) AS rd_days_10,
  rd_days_11 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 11), 0) AS rd_days_11,
  rd_days_12 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 12), 0) AS rd_days_12,
  rd_days_13 - ifnull((SELECT sum(ru_days) FROM Resource_Unavailability WHERE ru_res_no = @p_res_no
    AND date(ru_ybd) = date(rd_ybd) AND ru_pno = 13), 0) AS rd_days_13
FROM Resource_Days WHERE date(rd_ybd) = date(@p_ydate);
