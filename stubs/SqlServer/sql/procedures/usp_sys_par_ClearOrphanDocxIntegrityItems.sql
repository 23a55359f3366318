-- Stand-in for the database procedure: removes the Word (docx) files waiting for another integrity check (Parameters
-- type 'DX', its Folios_Storage fs_id as the code) whose storage record no longer exists.
DELETE FROM Parameters WHERE Par_Type = 'DX' AND NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = CAST(Parameters.Par_Code AS int));
