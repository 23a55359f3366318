-- Stand-in for the database procedure: the matter defaults named p_par_code, the Parameters row of type MD
-- whose par_details7 holds "name|value|name|value..." pairs (MatterManager.SetDefaultValues reads them).
-- @p_par_code varchar
SELECT par_details7 FROM Parameters WHERE Par_Type = 'MD' AND Par_Code = @p_par_code;
