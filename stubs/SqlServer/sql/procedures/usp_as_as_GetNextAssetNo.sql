-- Stand-in for the database procedure: the next asset number of a company, its code followed by its own counter
-- (sequence 'AS' and the company in sys_NextNumbers), at most 10 characters.
-- @p_as_co varchar
-- @p_as_next_no varchar OUTPUT
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('AS' || ifnull(@p_as_co, ''), 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'AS' || ifnull(@p_as_co, '');
SELECT substr(ifnull(@p_as_co, '') || printf('%05d', nn_last), 1, 10) AS "@p_as_next_no"
FROM sys_NextNumbers WHERE nn_application = 'AS' || ifnull(@p_as_co, '');
