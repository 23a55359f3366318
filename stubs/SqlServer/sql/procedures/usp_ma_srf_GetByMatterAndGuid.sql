-- Stand-in for the database procedure: the folios made from provider p_srf_provider's result p_srf_guid on matter
-- p_srf_matter.
-- @p_srf_provider varchar
-- @p_srf_matter int
-- @p_srf_guid varchar
SELECT * FROM Search_Result_Folios WHERE srf_provider = @p_srf_provider AND srf_matter = @p_srf_matter AND srf_guid = @p_srf_guid ORDER BY srf_id;
