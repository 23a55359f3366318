-- Stand-in for the database procedure: the firm's short office code, the last part of new client numbers
-- (par_details_1 of parameter 00/OFFICE; empty when none is set).
SELECT ifnull((SELECT par_details_1 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'OFFICE'), '') AS office;
