-- Stand-in for the database procedure: one diary appointment (DiaryDataSet.Diary); no row for an unknown id.
-- @p_di_ID int
SELECT * FROM Diary WHERE di_ID = @p_di_ID;
