-- Stand-in for the database procedure: the help topic of each form (ContextHelp), by form.
SELECT hlp_form, hlp_topic FROM ContextHelp ORDER BY hlp_form;
