-- Stand-in for the database procedure: one matter attendance by its id.
-- @p_cmat_id int
SELECT * FROM Matter_Attendances WHERE cmat_id = @p_cmat_id;
