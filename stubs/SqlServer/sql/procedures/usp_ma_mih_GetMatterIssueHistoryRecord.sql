-- Stand-in for the database procedure: one saved state of a matter issue by its history id.
-- @p_mis_ID int
SELECT * FROM Matter_Issue_His WHERE mis_ID = @p_mis_ID;
