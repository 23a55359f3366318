-- Stand-in for the database procedure: the next journal number of application w_application (e.g. CJ, cost
-- journals), counted up in sys_NextNumbers and returned in w_journal_no as the application code and the number.
-- @w_application varchar
-- @w_journal_no varchar OUTPUT
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES (@w_application, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = @w_application;
SELECT @w_application || nn_last AS "@w_journal_no" FROM sys_NextNumbers WHERE nn_application = @w_application;
