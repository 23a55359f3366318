-- Stand-in for the database procedure: periodic payment p_cpp_ID (PerPayDataSet.Per_Pay).
-- @p_cpp_ID int
SELECT * FROM Per_Pay WHERE cpp_ID = @p_cpp_ID;
