-- Stand-in for the database procedure: the service templates of service code p_sdt_code ('' or NULL: all), by code.
-- @p_sdt_code varchar
SELECT * FROM ServiceTemplates WHERE ifnull(@p_sdt_code, '') = '' OR sdt_code = @p_sdt_code ORDER BY sdt_code, sdt_ID;
