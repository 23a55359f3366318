-- Stand-in for the database procedure: the file name of the desktop's background image, the w_background option of
-- the miscellaneous processing options (srvsys_zzmmisc); none while it is not set.
SELECT po_value FROM Processing_Options WHERE po_group = 'MISC' AND po_key = '' AND po_name = 'w_background';
