-- Stand-in for the database procedure: the case plan actions taken on a matter.
-- @p_matter int
SELECT * FROM Action WHERE cp_matter_no = @p_matter ORDER BY cp_type, cp_sub_type, cp_details_code, cp_id;
