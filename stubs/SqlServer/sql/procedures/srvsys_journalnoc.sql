-- Stand-in for the database procedure: the next journal number of a series (w_application: 'GJ' general, 'BJ' billing,
-- 'AS' asset journals), counted up in sys_NextNumbers and returned as text.
-- @w_application varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES (@w_application, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = @w_application;
SELECT CAST(nn_last AS varchar) AS jrnl_no FROM sys_NextNumbers WHERE nn_application = @w_application;
