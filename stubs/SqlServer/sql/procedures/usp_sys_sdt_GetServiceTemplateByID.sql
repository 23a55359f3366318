-- Stand-in for the database procedure: the service template of id p_sdt_ID.
-- @p_sdt_ID int
SELECT * FROM ServiceTemplates WHERE sdt_ID = @p_sdt_ID;
