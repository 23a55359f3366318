-- Stand-in for the database procedure: how many folio changes from row version p_next_row_ver on ('0x' and 16 hex
-- digits) are still to be indexed (those marked skip left out).
-- @p_next_row_ver varchar
SELECT count(*) AS Remaining FROM Matter_Folios_RowVer
WHERE printf('0x%016X', mfr_row_ver) >= @p_next_row_ver AND mfr_skip = 0;
