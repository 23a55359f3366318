-- Stand-in for the database procedure: the next number of a numbering sequence (w_application, e.g. 'FO' for folios), counted up in sys_NextNumbers.
-- @w_application varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES (@w_application, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = @w_application;
SELECT nn_last FROM sys_NextNumbers WHERE nn_application = @w_application;
