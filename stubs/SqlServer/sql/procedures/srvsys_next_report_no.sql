-- Stand-in for the database procedure: the next sequential number of reports of type p_report_type, counted up in
-- sys_NextNumbers under 'REPORT ' and the type.
-- @p_report_type varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('REPORT ' || @p_report_type, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'REPORT ' || @p_report_type;
SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'REPORT ' || @p_report_type;
