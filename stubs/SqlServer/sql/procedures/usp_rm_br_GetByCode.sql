-- Stand-in for the database procedure: the brand with code p_br_brand_code (none for an unknown code).
-- @p_br_brand_code varchar
SELECT * FROM Brands WHERE br_brand_code = @p_br_brand_code;
