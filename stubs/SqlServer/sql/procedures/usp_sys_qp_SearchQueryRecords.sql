-- Stand-in for the database procedure: every user-defined query, by group and title.
SELECT * FROM UserQuery ORDER BY qp_group, qp_title, qp_id;
