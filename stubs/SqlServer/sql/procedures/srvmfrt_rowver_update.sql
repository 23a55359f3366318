-- Stand-in for the database procedure: keeps p_next_row_ver ('0x' and 16 hex digits) as the row version the indexer
-- goes on from (Matter_Folios_RowVer_Tracking, one row).
-- @p_next_row_ver varchar
DELETE FROM Matter_Folios_RowVer_Tracking;
INSERT INTO Matter_Folios_RowVer_Tracking (mfrt_row_ver) VALUES (@p_next_row_ver);
