-- Stand-in for the database procedure: marks every deleted folio's change skip, so that the indexer does not send
-- its delete again (called once the search index was deleted).
UPDATE Matter_Folios_RowVer SET mfr_skip = 1 WHERE mfr_deleted = 1;
