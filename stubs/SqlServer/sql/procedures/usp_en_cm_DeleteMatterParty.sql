-- Stand-in for the database procedure: takes an entity (client number) off the matters it is a party to, before the
-- entity itself is deleted.
-- @p_entity_id varchar
DELETE FROM VMatterParty1 WHERE cmp_person = @p_entity_id AND ifnull(cmp_party_ind, 'M') = 'M';
