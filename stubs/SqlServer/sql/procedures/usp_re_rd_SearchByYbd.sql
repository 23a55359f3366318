-- Stand-in for the database procedure: the firm's budget days of the financial year beginning on the day of p_rd_ybd.
-- @p_rd_ybd datetime
SELECT * FROM Resource_Days WHERE date(rd_ybd) = date(@p_rd_ybd);
