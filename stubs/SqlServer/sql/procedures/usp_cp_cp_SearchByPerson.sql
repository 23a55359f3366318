-- Stand-in for the database procedure: the periodic payments to person p_cpp_person (PerPaySearchDataSet.VPer_Pay1),
-- by start date.
-- @p_cpp_person varchar
SELECT * FROM Per_Pay WHERE cpp_person = @p_cpp_person ORDER BY cpp_date_st, cpp_ID;
