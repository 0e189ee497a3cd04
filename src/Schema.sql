-- The schema of a new EasyInvoice database and the rows it must hold before any screen works.
-- dbSqlite.CreateDatabase runs it; it ships inside the program as an embedded resource.
-- Dates are TEXT in 'dd-MMM-yyyy' form; money and percents are REAL (read as double); flags and
-- quantities are INTEGER.

CREATE TABLE tblusers (
    UserID          INTEGER PRIMARY KEY AUTOINCREMENT,
    UserFullName    TEXT,
    Username        TEXT    NOT NULL,
    UserPassword    TEXT    NOT NULL,              -- Base64(UTF-8 bytes of the password)
    UserTitle       TEXT,
    AccessPOS       INTEGER NOT NULL DEFAULT 0,     -- 0/1
    AccessInvoices  INTEGER NOT NULL DEFAULT 0,
    AccessInventory INTEGER NOT NULL DEFAULT 0,
    AccessOrders    INTEGER NOT NULL DEFAULT 0,
    AccessRevenue   INTEGER NOT NULL DEFAULT 0,
    AccessExpenses  INTEGER NOT NULL DEFAULT 0,
    AccessCustomers INTEGER NOT NULL DEFAULT 0,
    AccessAdmin     INTEGER NOT NULL DEFAULT 0,
    PaperSize       TEXT    DEFAULT 'A4',           -- 'A4' | 'Thermal' | anything else = US Letter
    ThermalSize     TEXT    DEFAULT '80',           -- '57' selects 57 mm, anything else 80 mm
    PrintHeader     INTEGER DEFAULT 1,              -- compared as text with "1"
    PrintFooter     INTEGER DEFAULT 1,              -- compared as text with "1"
    Q1              TEXT,
    A1              TEXT,
    Q2              TEXT,
    A2              TEXT
);

CREATE TABLE tblsettings (
    SettingsID      INTEGER PRIMARY KEY,            -- rows 1..5 are read BY POSITION; keep rowid = SettingsID
    SettingName     TEXT,
    SettingInt      INTEGER NOT NULL DEFAULT 0,
    SettingPercent  REAL    NOT NULL DEFAULT 0,     -- read with a (double) cast in Admin/Settings.xaml.cs
    SettingValue    TEXT
);

CREATE TABLE tblcompany (
    CoID            INTEGER PRIMARY KEY,            -- 1 = logo row; also = Properties.Settings.Default.DefaultBranch
    CoName          TEXT,
    CoAddress       TEXT,
    CoTel           TEXT,
    CoEmail         TEXT,
    CoWebsite       TEXT,
    CoCR            TEXT,                           -- read as "CoCR" and as "CoCr"
    CoVAT           TEXT,
    CoInvTitle      TEXT,
    CoFooterLine    TEXT,
    CoPolicy        TEXT,
    CoLogo          BLOB                            -- must be a decodable image (PNG/JPEG/BMP...)
);

CREATE TABLE tblcustomers (                         -- column ORDER matters (read by position)
    Id              INTEGER PRIMARY KEY AUTOINCREMENT, -- [0]
    Name            TEXT,                           -- [1]
    Title           TEXT,                           -- [2]
    Company         TEXT,                           -- [3]
    Address         TEXT,                           -- [4]
    Tel             TEXT,                           -- [5]
    Mobile          TEXT,                           -- [6]
    Email           TEXT,                           -- [7]
    Note            TEXT                            -- [8]
);

CREATE TABLE tblinventory (
    ItemCode        TEXT,
    ItemUPC         TEXT    NOT NULL,
    ItemDescription TEXT,
    ItemAttribute   TEXT,
    ItemSize        TEXT,
    ItemQty         INTEGER NOT NULL DEFAULT 0,
    ItemCost        REAL    NOT NULL DEFAULT 0,
    ItemPrice       REAL    NOT NULL DEFAULT 0,
    ItemDiscount    REAL    NOT NULL DEFAULT 0,     -- fraction, e.g. 0.10
    ItemTaxCode     INTEGER NOT NULL DEFAULT 0,     -- 1 = taxable
    ItemTax         REAL    NOT NULL DEFAULT 0,     -- fraction, e.g. 0.05
    ItemNetSales    REAL    NOT NULL DEFAULT 0,
    ItemVendorName  TEXT    DEFAULT ''              -- '' not NULL: NULL rows vanish from the DataView LIKE filters
);

CREATE TABLE tblposmain (
    InvID                  INTEGER PRIMARY KEY AUTOINCREMENT, -- MAX(InvID)+1 builds the invoice number
    InvNo                  TEXT NOT NULL,           -- 'bbb-yyMMdd-nnnnn'
    InvDate                TEXT,                    -- 'dd-MMM-yyyy'
    InvTime                TEXT,                    -- 'HH:mm:ss'
    InvPrice               REAL NOT NULL DEFAULT 0,
    InvTTLPrice            REAL NOT NULL DEFAULT 0,
    InvDiscount            REAL NOT NULL DEFAULT 0,
    InvTax                 REAL NOT NULL DEFAULT 0,
    InvNet                 REAL NOT NULL DEFAULT 0,
    InvCustomerName        TEXT,
    InvCustomerContact     TEXT,
    InvCreatedBy           TEXT,
    InvRefundVoucher       TEXT,
    InvRefundVoucherAmount REAL NOT NULL DEFAULT 0,
    InvFOP                 TEXT
);

CREATE TABLE tblpos (                               -- must NOT contain a column named RefundQty
    ItemInv          TEXT NOT NULL,                 -- = tblposmain.InvNo
    ItemDate         TEXT,                          -- 'dd-MMM-yyyy'
    ItemCode         TEXT,
    ItemUPC          TEXT,
    ItemDescription  TEXT,
    ItemAttribute    TEXT,
    ItemSize         TEXT,
    ItemQty          INTEGER NOT NULL DEFAULT 0,
    ItemRefundedQty  INTEGER NOT NULL DEFAULT 0,
    ItemCost         REAL    NOT NULL DEFAULT 0,
    ItemPrice        REAL    NOT NULL DEFAULT 0,
    ItemTTLPrice     REAL    NOT NULL DEFAULT 0,
    ItemDiscount     REAL    NOT NULL DEFAULT 0,    -- amount
    ItemTaxCode      INTEGER NOT NULL DEFAULT 0,
    ItemTax          REAL    NOT NULL DEFAULT 0,    -- amount
    ItemNet          REAL    NOT NULL DEFAULT 0,
    ItemCustomerID   TEXT,
    ItemCustomerName TEXT,
    ItemVendorName   TEXT
);

CREATE TABLE tblrefundvouchers (
    ID                  INTEGER PRIMARY KEY AUTOINCREMENT, -- MAX(ID)+1 builds the voucher number
    CustomerName        TEXT,
    Tel                 TEXT,
    VoucherDate         TEXT,                       -- 'dd-MMM-yyyy'
    RefundVoucher       TEXT NOT NULL,              -- 'Rbbb-yyMMdd-nnnnn'
    RefundVoucherAmount REAL NOT NULL DEFAULT 0,
    AvlAmount           REAL NOT NULL DEFAULT 0,
    InvoiceNo           TEXT,
    Status              TEXT DEFAULT 'O',           -- 'O' open, 'R' redeemed
    CreatedBy           TEXT,
    ChangedBy           TEXT,
    NewInvNo            TEXT,
    NewDate             TEXT                        -- 'dd-MMM-yyyy' or 'NA'
);

CREATE TABLE tblsavedorders (                       -- one row per line of a saved order
    Ref         TEXT NOT NULL,                      -- 'S-ddMMyyHHmmss'
    CompanyName TEXT,                               -- holds the customer text "name | contact"
    SavedDate   TEXT,                               -- 'dd-MMM-yyyy'
    TotalItems  INTEGER NOT NULL DEFAULT 0,
    NetPrice    REAL    NOT NULL DEFAULT 0,
    UPC         TEXT,
    Qty         INTEGER NOT NULL DEFAULT 0,
    Username    TEXT
);

CREATE TABLE tblorders (
    ItemCode        TEXT,
    ItemUPC         TEXT,
    ItemDescription TEXT,
    ItemAttribute   TEXT,
    ItemSize        TEXT,
    ItemQty         INTEGER NOT NULL DEFAULT 0,
    ItemVendorName  TEXT DEFAULT ''                 -- never written; only keeps the "Vendor Name" RowFilter
                                                    -- in OrdersPage.xaml.cs from throwing
);

CREATE TABLE tblexpenses (
    ReportID            INTEGER PRIMARY KEY AUTOINCREMENT,
    ExpenseCode         TEXT NOT NULL,              -- 'Exp-ddMMyymmss-nnn'
    ReportDate          TEXT,                       -- 'dd-MMM-yyyy'
    BusinessPurpose     TEXT,
    BusinessDescription TEXT,
    Status              TEXT,                       -- 'New' | 'Pending' | 'Paid'
    TotalCost           REAL NOT NULL DEFAULT 0
);

CREATE TABLE tblexpenseitems (
    ID           INTEGER PRIMARY KEY AUTOINCREMENT,
    ExpenseCode  TEXT NOT NULL,
    ExpenseDate  TEXT,                              -- 'dd-MMM-yyyy'
    ExpenseTitle TEXT,
    Category     TEXT,
    ExpenseCost  REAL NOT NULL DEFAULT 0
);

CREATE TABLE tblexpenseattachements (               -- column ORDER matters: Row[0]=ID, Row[3]=FileName
    ID                INTEGER PRIMARY KEY AUTOINCREMENT,
    ExpenseCode       TEXT NOT NULL,
    ExpenseAttachment BLOB,
    FileName          TEXT
);

-- ---------------------------------------------------------------- seed rows
-- First user. 'Admin' (exact case) is the protected account (Users.xaml.cs, addusers.xaml.cs).
-- Password is Base64(UTF-8("admin")) = 'YWRtaW4=' -> log in as Admin / admin, then change it.
INSERT INTO tblusers (UserFullName, Username, UserPassword, UserTitle,
                      AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue,
                      AccessExpenses, AccessCustomers, AccessAdmin,
                      PaperSize, ThermalSize, PrintHeader, PrintFooter, Q1, A1, Q2, A2)
VALUES ('Administrator', 'Admin', 'YWRtaW4=', 'Administrator',
        1, 1, 1, 1, 1, 1, 1, 1,
        'A4', '80', 1, 1, NULL, NULL, NULL, NULL);  -- no security answers until the user sets them

-- The five settings rows, exactly as Admin/Settings.xaml.cs would create them on an empty table, in SettingsID order.
INSERT INTO tblsettings (SettingsID, SettingName, SettingInt, SettingPercent, SettingValue) VALUES (1, 'Currency',        0, 0, '$');
INSERT INTO tblsettings (SettingsID, SettingName, SettingInt, SettingPercent, SettingValue) VALUES (2, 'MaxDaysToRefund', 0, 0, 'N');
INSERT INTO tblsettings (SettingsID, SettingName, SettingInt, SettingPercent, SettingValue) VALUES (3, 'Tax',             0, 0, 'N');
INSERT INTO tblsettings (SettingsID, SettingName, SettingInt, SettingPercent, SettingValue) VALUES (4, 'Discount',        0, 0, 'N');
INSERT INTO tblsettings (SettingsID, SettingName, SettingInt, SettingPercent, SettingValue) VALUES (5, 'Markup',          0, 0, 'N');
-- NOTE: SettingInt=0 in row 2 means every refund is refused (InvoiceDetails.xaml.cs);
-- e.g. UPDATE tblsettings SET SettingInt = 30 WHERE SettingsID = 2; to allow 30 days.

-- Company row 1 (and the branch row: CoID must also equal Properties.Settings.Default.DefaultBranch).
-- CoLogo is a valid 1x1 white PNG so PrintVouchers.LoadImage / PreviewRefund.LoadImage do not throw.
INSERT INTO tblcompany (CoID, CoName, CoAddress, CoTel, CoEmail, CoWebsite, CoCR, CoVAT,
                        CoInvTitle, CoFooterLine, CoPolicy, CoLogo)
VALUES (1, 'My Company', 'Street, City', '000-000', 'info@example.com', 'www.example.com', 'CR-0000', 'VAT-0000',
        'INVOICE', 'Thank you for your business', 'Returns accepted with receipt.',
        X'89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C49444154789C63F8FFFF3F0005FE02FE0DEF46B80000000049454E44AE426082');
