-- Stand-in for the database procedure: every charge rate, by scale, activity code and resource type.
SELECT * FROM ChargeRates ORDER BY mrc_scale, mrc_act_code, mrc_res_type, mrc_date;
