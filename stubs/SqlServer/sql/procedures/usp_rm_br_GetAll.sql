-- Stand-in for the database procedure: every brand, by code (BrandsManager.GetAllBrands).
SELECT * FROM Brands ORDER BY br_brand_code;
