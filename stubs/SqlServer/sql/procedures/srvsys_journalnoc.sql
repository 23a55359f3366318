-- Stand-in for the database procedure: the next journal number of a journal series (w_application, e.g. 'GJ', 'TJ',
-- 'IJ'): the series code followed by its own counter (sequence 'J' and the code in sys_NextNumbers).
-- @w_application varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('J' || @w_application, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'J' || @w_application;
SELECT @w_application || nn_last AS jrnl_no FROM sys_NextNumbers WHERE nn_application = 'J' || @w_application;
