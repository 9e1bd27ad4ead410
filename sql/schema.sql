-- The WHS database: tables, stored procedures and the admin screens' rights, for SQL Server.
CREATE TABLE Rights (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    Name VARCHAR(100),
    ParentRightsId BIGINT NULL
)
GO
CREATE TABLE UserRoles (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    Name VARCHAR(100),
    Description VARCHAR(100),
    Status INT,
    CreatedBy BIGINT,
    CreatedOn DATETIME DEFAULT GETDATE(),
    ModifiedBy BIGINT,
    ModifiedOn DATETIME
)
GO
CREATE TABLE UserRoleRights (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    UserRoleId BIGINT,
    RightsId BIGINT,
    Type CHAR(1)
)
GO
CREATE TABLE [User] (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    UserTitle VARCHAR(10),
    FirstName VARCHAR(100),
    LastName VARCHAR(100),
    LoginId VARCHAR(100),
    Password VARCHAR(100),
    AddressLine1 VARCHAR(100),
    AddressLine2 VARCHAR(100),
    AddressLine3 VARCHAR(100),
    City VARCHAR(100),
    Postal VARCHAR(100),
    Country VARCHAR(100),
    PrimaryPhone VARCHAR(100),
    PrimaryExtension VARCHAR(100),
    SecondaryPhone VARCHAR(100),
    SecondaryExtension VARCHAR(100),
    Email VARCHAR(100),
    RoleId BIGINT,
    Status INT,
    LoggedIn BIT,
    Locked BIT,
    LastLogin DATETIME,
    LogoutTime DATETIME,
    CreatedBy BIGINT,
    CreatedOn DATETIME DEFAULT GETDATE(),
    ModifiedBy BIGINT,
    ModifiedOn DATETIME
)
GO
CREATE TABLE Category (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    Name VARCHAR(50),
    Description VARCHAR(50),
    Note VARCHAR(50),
    CategoryType VARCHAR(50),
    ParentCategoryId BIGINT NULL,
    CategoryLevel VARCHAR(100),
    CreatedBy BIGINT,
    CreatedOn DATETIME DEFAULT GETDATE(),
    ModifiedBy BIGINT,
    ModifiedOn DATETIME
)
GO
CREATE TABLE Product (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    Name VARCHAR(100),
    SKU VARCHAR(100),
    Code VARCHAR(100),
    Description VARCHAR(200),
    Note VARCHAR(200),
    MetaTitle VARCHAR(100),
    MetaKeyword VARCHAR(100),
    MetaDescription VARCHAR(100),
    Price DECIMAL(18,2),
    CostPrice DECIMAL(18,2),
    DiscountOverwrite VARCHAR(2),
    ApplicableDiscount DECIMAL(18,2),
    ApplicableDiscountType CHAR(1),
    DiscountStackable VARCHAR(2),
    DiscountId BIGINT,
    CurrentStock BIGINT,
    MinimumStock BIGINT,
    MinimumQuantityAction VARCHAR(100),
    AdminEmail VARCHAR(100),
    Visibility VARCHAR(100),
    Warranty CHAR(1),
    WarrantyDetails VARCHAR(500),
    CreatedBy BIGINT,
    CreatedOn DATETIME DEFAULT GETDATE(),
    ModifiedBy BIGINT,
    ModifiedOn DATETIME
)
GO
CREATE TABLE ProductImage (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    ProductId BIGINT,
    Name VARCHAR(100),
    IsPrimary CHAR(1)
)
GO
CREATE TABLE ProductCategory (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    ProductId BIGINT,
    CategoryId BIGINT,
    CreatedBy BIGINT,
    CreatedOn DATETIME DEFAULT GETDATE()
)
GO

-- Every row of one table, named by the caller.
CREATE PROCEDURE CommonSelection @TblName VARCHAR(100)
AS
DECLARE @Sql VARCHAR(200)
SET @Sql = 'SELECT * FROM ' + QUOTENAME(@TblName)
EXEC(@Sql)
GO
CREATE PROCEDURE FetchDetailUser @ID BIGINT
AS
SELECT * FROM [User] WHERE Id = @ID
GO
-- Every product screen reads the same row.
CREATE PROCEDURE FetchDetailProduct @ID BIGINT, @screen VARCHAR(50)
AS
SELECT * FROM Product WHERE Id = @ID
GO

-- The save procedures insert when @Id is 0 and update row @Id otherwise.
CREATE PROCEDURE InsUpdUserRole @Id BIGINT, @Call_Type INT, @Name VARCHAR(100), @Description VARCHAR(100), @User_Id BIGINT
AS
IF @Id = 0
    INSERT INTO UserRoles (Name, Description, Status, CreatedBy) VALUES (@Name, @Description, 1, @User_Id)
ELSE
    UPDATE UserRoles SET Name = @Name, Description = @Description, ModifiedBy = @User_Id, ModifiedOn = GETDATE() WHERE Id = @Id
GO
CREATE PROCEDURE InsUpdUser @Id BIGINT, @Call_Type INT, @User_Title VARCHAR(10), @First_Name VARCHAR(100), @Last_Name VARCHAR(100),
    @Login_Id VARCHAR(100), @Password VARCHAR(100), @Address_Line1 VARCHAR(100), @Address_Line2 VARCHAR(100), @Address_Line3 VARCHAR(100),
    @City VARCHAR(100), @Postal VARCHAR(100), @Country VARCHAR(100), @Primary_Phone VARCHAR(100), @Primary_Extension VARCHAR(100),
    @Secondary_Phone VARCHAR(100), @Secondary_Extension VARCHAR(100), @Email VARCHAR(100), @RoleID INT, @Status INT, @Logged_In INT,
    @Locked INT, @Last_Login DATETIME, @Logout_time DATETIME, @User_Id BIGINT
AS
IF @Id = 0
    INSERT INTO [User] (UserTitle, FirstName, LastName, LoginId, Password, AddressLine1, AddressLine2, AddressLine3, City, Postal, Country,
        PrimaryPhone, PrimaryExtension, SecondaryPhone, SecondaryExtension, Email, RoleId, Status, LoggedIn, Locked, LastLogin, LogoutTime, CreatedBy)
    VALUES (@User_Title, @First_Name, @Last_Name, @Login_Id, @Password, @Address_Line1, @Address_Line2, @Address_Line3, @City, @Postal, @Country,
        @Primary_Phone, @Primary_Extension, @Secondary_Phone, @Secondary_Extension, @Email, @RoleID, @Status, @Logged_In, @Locked, @Last_Login, @Logout_time, @User_Id)
ELSE
    UPDATE [User] SET UserTitle = @User_Title, FirstName = @First_Name, LastName = @Last_Name, LoginId = @Login_Id, Password = @Password,
        AddressLine1 = @Address_Line1, AddressLine2 = @Address_Line2, AddressLine3 = @Address_Line3, City = @City, Postal = @Postal, Country = @Country,
        PrimaryPhone = @Primary_Phone, PrimaryExtension = @Primary_Extension, SecondaryPhone = @Secondary_Phone, SecondaryExtension = @Secondary_Extension,
        Email = @Email, RoleId = @RoleID, Status = @Status, LoggedIn = @Logged_In, Locked = @Locked, LastLogin = @Last_Login, LogoutTime = @Logout_time,
        ModifiedBy = @User_Id, ModifiedOn = GETDATE()
    WHERE Id = @Id
GO
-- Type 'R' is a role's right and 'U' a user's; 'A' gives each user of role @User_Role_Id the role's
-- rights in place of the rights the user had.
CREATE PROCEDURE InsUpdUserRoleRights @Call_Type BIGINT, @User_Role_Id BIGINT, @Rights_Id BIGINT, @Rights_Type CHAR(1)
AS
IF @Rights_Type = 'A'
BEGIN
    DELETE FROM UserRoleRights WHERE Type = 'U' AND UserRoleId IN (SELECT Id FROM [User] WHERE RoleId = @User_Role_Id)
    INSERT INTO UserRoleRights (UserRoleId, RightsId, Type)
    SELECT u.Id, r.RightsId, 'U' FROM [User] u INNER JOIN UserRoleRights r ON r.UserRoleId = u.RoleId
    WHERE r.Type = 'R' AND u.RoleId = @User_Role_Id
END
ELSE
    INSERT INTO UserRoleRights (UserRoleId, RightsId, Type) VALUES (@User_Role_Id, @Rights_Id, @Rights_Type)
GO
CREATE PROCEDURE InsertUpdateCategory @Id BIGINT, @Name VARCHAR(50), @Description VARCHAR(50), @Note VARCHAR(50), @Category_Type VARCHAR(50),
    @Parent_Category_Id BIGINT, @Category_Level VARCHAR(100), @User_Id BIGINT
AS
IF @Id = 0
    INSERT INTO Category (Name, Description, Note, CategoryType, ParentCategoryId, CategoryLevel, CreatedBy)
    VALUES (@Name, @Description, @Note, @Category_Type, NULLIF(@Parent_Category_Id, 0), @Category_Level, @User_Id)
ELSE
    UPDATE Category SET Name = @Name, Description = @Description, Note = @Note, CategoryType = @Category_Type,
        ParentCategoryId = NULLIF(@Parent_Category_Id, 0), CategoryLevel = @Category_Level, ModifiedBy = @User_Id, ModifiedOn = GETDATE()
    WHERE Id = @Id
GO
CREATE PROCEDURE InsUpdProduct @Call_Type INT, @Mode INT, @Id BIGINT, @Product_Name VARCHAR(100), @SKU VARCHAR(100), @Code VARCHAR(100),
    @Description VARCHAR(200), @Note VARCHAR(200), @Meta_Title VARCHAR(100), @Meta_Keyword VARCHAR(100), @Meta_Description VARCHAR(100),
    @Price DECIMAL(18,2), @Cost_Price DECIMAL(18,2), @Discount_Overwrite VARCHAR(2), @Applicable_Discount DECIMAL(18,2),
    @Discount_Stackable VARCHAR(2), @Discount_Id BIGINT, @CreatedBy_Id BIGINT, @Product_Id BIGINT OUTPUT, @Applicable_Discount_Type CHAR(1)
AS
IF @Id = 0
BEGIN
    INSERT INTO Product (Name, SKU, Code, Description, Note, MetaTitle, MetaKeyword, MetaDescription, Price, CostPrice,
        DiscountOverwrite, ApplicableDiscount, ApplicableDiscountType, DiscountStackable, DiscountId, CreatedBy)
    VALUES (@Product_Name, @SKU, @Code, @Description, @Note, @Meta_Title, @Meta_Keyword, @Meta_Description, @Price, @Cost_Price,
        @Discount_Overwrite, @Applicable_Discount, @Applicable_Discount_Type, @Discount_Stackable, @Discount_Id, @CreatedBy_Id)
    SET @Product_Id = SCOPE_IDENTITY()
END
ELSE
BEGIN
    UPDATE Product SET Name = @Product_Name, SKU = @SKU, Code = @Code, Description = @Description, Note = @Note, MetaTitle = @Meta_Title,
        MetaKeyword = @Meta_Keyword, MetaDescription = @Meta_Description, Price = @Price, CostPrice = @Cost_Price,
        DiscountOverwrite = @Discount_Overwrite, ApplicableDiscount = @Applicable_Discount, ApplicableDiscountType = @Applicable_Discount_Type,
        DiscountStackable = @Discount_Stackable, DiscountId = @Discount_Id, ModifiedBy = @CreatedBy_Id, ModifiedOn = GETDATE()
    WHERE Id = @Id
    SET @Product_Id = @Id
END
GO
CREATE PROCEDURE InsUpdProductImage @Call_Type INT, @Id BIGINT, @Product_Id BIGINT, @File_Name VARCHAR(100), @IS_Primary VARCHAR(1)
AS
IF @Id = 0
    INSERT INTO ProductImage (ProductId, Name, IsPrimary) VALUES (@Product_Id, @File_Name, @IS_Primary)
ELSE
    UPDATE ProductImage SET ProductId = @Product_Id, Name = @File_Name, IsPrimary = @IS_Primary WHERE Id = @Id
GO
-- Call type 2 links the product to one category.
CREATE PROCEDURE InsertUpdateProductCategory @Call_Type INT, @Product_Id BIGINT, @Category_Id BIGINT, @User_Id BIGINT
AS
IF @Call_Type = 2
    INSERT INTO ProductCategory (ProductId, CategoryId, CreatedBy) VALUES (@Product_Id, @Category_Id, @User_Id)
GO
CREATE PROCEDURE InsUpdProductStore @Call_Type INT, @Id BIGINT, @Current_Stock BIGINT, @Minimum_Stock BIGINT,
    @Minimum_Quantity_Action VARCHAR(100), @Admin_Email VARCHAR(100), @Visibility VARCHAR(100), @Warranty CHAR(1), @Warranty_Details VARCHAR(500)
AS
UPDATE Product SET CurrentStock = @Current_Stock, MinimumStock = @Minimum_Stock, MinimumQuantityAction = @Minimum_Quantity_Action,
    AdminEmail = @Admin_Email, Visibility = @Visibility, Warranty = @Warranty, WarrantyDetails = @Warranty_Details
WHERE Id = @Id
GO

-- The admin screens, under their menus.
INSERT INTO Rights (Name, ParentRightsId) VALUES ('User Management', NULL), ('Masters', NULL), ('Catalogue', NULL)
GO
INSERT INTO Rights (Name, ParentRightsId)
SELECT 'Create User', Id FROM Rights WHERE Name = 'User Management'
UNION ALL SELECT 'User Listing', Id FROM Rights WHERE Name = 'User Management'
UNION ALL SELECT 'Create Role', Id FROM Rights WHERE Name = 'User Management'
UNION ALL SELECT 'Apply Rights', Id FROM Rights WHERE Name = 'User Management'
UNION ALL SELECT 'Roles Listing', Id FROM Rights WHERE Name = 'Masters'
UNION ALL SELECT 'Create Category', Id FROM Rights WHERE Name = 'Catalogue'
UNION ALL SELECT 'Create Product', Id FROM Rights WHERE Name = 'Catalogue'
UNION ALL SELECT 'Product Listing', Id FROM Rights WHERE Name = 'Catalogue'
GO
