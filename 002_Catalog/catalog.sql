-- Схема базы каталога киоска. Типы дают те значения, к которым код их приводит:
-- INT - Int32, TINYINT - Byte, DOUBLE - Double, TEXT - String, DATETIME - DateTime.

-- Вложенное множество каталогов; корень - узел уровня 0
CREATE TABLE tree (
    id INTEGER PRIMARY KEY,
    CatalogName TEXT,
    l INT,
    l_id INT,
    r_id INT
);
INSERT INTO tree (CatalogName, l, l_id, r_id) VALUES ('Каталог', 0, 1, 2);

CREATE TABLE products (
    ID INTEGER PRIMARY KEY,
    CatalogID INT,
    ShortName TEXT,
    LongName TEXT,
    Price DOUBLE,
    сurr1 TEXT,
    Measure TINYINT,
    DescFile TEXT,
    Description TEXT,
    Img TEXT
);

CREATE TABLE barcodes (
    ID INTEGER PRIMARY KEY,
    ProductID INT,
    Barcode TEXT
);

-- Справочник свойств: type 0 - строка, 1 - целое, 2 - дробное, 3 - цвет, 4 - массив
CREATE TABLE properties (
    ID INTEGER PRIMARY KEY,
    name TEXT,
    type TINYINT,
    measure TEXT
);

CREATE TABLE productsProperties (
    ID INTEGER PRIMARY KEY,
    productID INT,
    propID INT,
    weight INT,
    [string] TEXT,
    [integer] INT,
    [float] DOUBLE
);

CREATE TABLE orders (
    ID INTEGER PRIMARY KEY,
    Kiosk TEXT,
    OrderDate DATETIME,
    Summa DOUBLE
);

CREATE TABLE ordersItems (
    ID INTEGER PRIMARY KEY,
    OrderID INT,
    ProductID INT,
    ShortName TEXT,
    Price DOUBLE,
    ItemsCount INT
);
