-- Stand-in for the database procedure: adds a line of text from user p_pl_userid to the process log (Process_Log),
-- with the time.
-- @p_pl_userid varchar
-- @p_pl_text varchar
INSERT INTO Process_Log (pl_userid, pl_text, pl_date)
VALUES (@p_pl_userid, @p_pl_text, strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'));
